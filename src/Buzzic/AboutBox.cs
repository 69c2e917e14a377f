/*
 * Shows a fixed-size, centered dialog with read-only multiline text and one Close button. That
 * button is both AcceptButton and CancelButton, so Enter and Escape also close the dialog, and its
 * Cancel DialogResult is what ShowDialog returns.
 */
namespace Buzzic {
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	public class AboutBox : System.Windows.Forms.Form {
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.TextBox tbAbout;
		private System.ComponentModel.Container components;

		public AboutBox() {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// This runs after InitializeComponent, which creates tbAbout and blanks its Text; if
			// it ran earlier, the field would still be null.
			tbAbout.Text = "Created by Jane Doe, 2008\r\n\r\nICQ: 123 456 789\r\ne-mail: author@mail.example\r\nSkype: jane_doe_example";
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.btnClose = new System.Windows.Forms.Button();
			this.tbAbout = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// btnClose
			// 
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnClose.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;

			this.btnClose.Location = new System.Drawing.Point(206, 110);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(72, 32);
			this.btnClose.TabIndex = 0;
			this.btnClose.Text = "Close";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// tbAbout
			// 
			this.tbAbout.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tbAbout.Location = new System.Drawing.Point(8, 8);
			this.tbAbout.Multiline = true;
			this.tbAbout.Name = "tbAbout";
			this.tbAbout.ReadOnly = true;
			this.tbAbout.Size = new System.Drawing.Size(272, 88);
			this.tbAbout.TabIndex = 1;
			this.tbAbout.Text = "";
			// 
			// AboutBox
			// 
			this.AcceptButton = this.btnClose;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnClose;
			this.ClientSize = new System.Drawing.Size(290, 150);
			this.Controls.Add(this.tbAbout);
			this.Controls.Add(this.btnClose);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutBox";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "About Buzzic 2";
			this.ResumeLayout(false);

		}
		#endregion

		private void btnClose_Click(object sender, System.EventArgs e) {
			Close();
		}
	}
}
