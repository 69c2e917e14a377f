/*
 * Edits one instrument reached through an unmanaged pointer. Operator kinds in the left tree can
 * be dragged onto the drawing panel, and three combo boxes write note, note length and volume
 * straight into the instrument. Combo values are signed bytes: non-negative values are literal
 * numbers, and negative ones name an entry in byteSequenceNames. The window's position and size
 * are kept in static fields on close and restored on the next load, so every editor instance
 * shares them.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Buzzic
{
	public partial class InstrumentEditor : Form
	{
		public struct OperationEditData
		{
			public unsafe Operation* op;
			public int param;
			public int type;
		}

		private int insNo;

        private unsafe Instrument* ins;

        /// <summary>
        /// A negative value means no operator has focus; the Delete menu item is enabled only while
        /// this or focusedLine is zero or greater.
        /// </summary>
        private int focusedOper;

        private int focusedLine;

        private int lineFromObj;

        private int lineFromPort;

        private string[] byteSequenceNames;

        private tagPOINT lineFrom;

        private unsafe HFONT__* hFont;

        private static Point lastWinPos;

        private static Size lastWinSize;

        private ContextMenu contextMenu1;

        private MenuItem menuItemDelete;

        private System.Windows.Forms.Label label1;

        private System.Windows.Forms.Label label2;

        private System.Windows.Forms.ComboBox cmbNote;

        private System.Windows.Forms.ComboBox cmbNoteLen;

        private System.Windows.Forms.Label label3;

        private System.Windows.Forms.TextBox dfStackSize;

        private System.Windows.Forms.Label label4;

        private System.Windows.Forms.Label label5;

        private System.Windows.Forms.TextBox dfAmplitude;

        private System.Windows.Forms.ComboBox cmbVolume;

        private System.Windows.Forms.HScrollBar hScrollBar1;

        private System.Windows.Forms.VScrollBar vScrollBar1;

        private tagPOINT lastMovePos;

        private Button btnPlay;

        private Button btnClose;

        private System.Windows.Forms.TreeView tvOperators;

        private Panel panelLeft;

        private Panel pic;

        private Container components;

		public InstrumentEditor()
		{
			this.InitializeComponent();
		}

        /// <summary>
        /// Negative values map to sequence names as -1 - val, so -1 shows byteSequenceNames[0] and
        /// -3 shows byteSequenceNames[2]; a null name shows empty text.
        /// </summary>
        public void SetComboStreamValue(ComboBox cb, sbyte val)
		{
			if (val >= 0)
			{
				cb.Text = Convert.ToString(val);
			}
			else
			{
				int index = -1 - val;
				if (this.byteSequenceNames[index] != null)
				{
					cb.Text = this.byteSequenceNames[index];
				}
				else
				{
					cb.Text = string.Empty;
				}
			}
		}

        /// <summary>
        /// Reverses SetComboStreamValue by matching the text against the first g_byteSequencesCount
        /// names. The loop does not stop at a match, so the last matching name wins.
        /// </summary>
        public sbyte GetComboStreamValue(ComboBox cb)
		{
			sbyte result = 0;
			bool found = false;
			int index = 0;
			if (0 < Module.g_byteSequencesCount)
			{
				do
				{
					if (this.byteSequenceNames[index].Equals(cb.Text))
					{
						found = true;
						result = (sbyte)(-1 - index);
					}
					index++;
				}
				while (index < Module.g_byteSequencesCount);
			}
			// Text that is not a name is parsed as an integer and clamped, so "200" gives 127 and
			// "-5" gives 0. Non-numeric text makes Convert.ToInt32 throw, and the exception
			// reaches the caller.
			if (!found)
			{
				int value = Convert.ToInt32(cb.Text);
				if (value < 0)
				{
					value = 0;
				}
				else if (value > 127)
				{
					value = 127;
				}
				result = (sbyte)value;
			}
			return result;
		}

		protected override unsafe void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.components != null)
				{
					this.components.Dispose();
				}
				// The native font handle is released and then nulled, so a second dispose skips
				// it.
				if (this.hFont != null)
				{
					Module.DeleteObject(this.hFont);
					this.hFont = null;
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.btnPlay = new Button();
			this.btnClose = new Button();
			this.tvOperators = new System.Windows.Forms.TreeView();
			this.panelLeft = new Panel();
			this.pic = new MyPanel();
			this.contextMenu1 = new ContextMenu();
			this.menuItemDelete = new MenuItem();
			this.vScrollBar1 = new VScrollBar();
			this.hScrollBar1 = new HScrollBar();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.cmbNote = new System.Windows.Forms.ComboBox();
			this.cmbNoteLen = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.dfStackSize = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.dfAmplitude = new System.Windows.Forms.TextBox();
			this.cmbVolume = new System.Windows.Forms.ComboBox();
			this.panelLeft.SuspendLayout();
			this.pic.SuspendLayout();
			base.SuspendLayout();
			this.btnPlay.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.btnPlay.Location = new Point(584, 424);
			this.btnPlay.Name = "btnPlay";
			this.btnPlay.Size = new Size(64, 40);
			this.btnPlay.TabIndex = 0;
			this.btnPlay.Text = "Play";
			this.btnPlay.Click += this.btnPlay_Click;
			this.btnClose.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.btnClose.DialogResult = DialogResult.Cancel;
			this.btnClose.Location = new Point(656, 424);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new Size(64, 40);
			this.btnClose.TabIndex = 1;
			this.btnClose.Text = "Close";
			this.btnClose.Click += this.btnClose_Click;
			this.tvOperators.Dock = DockStyle.Fill;
			this.tvOperators.ImageIndex = -1;
			this.tvOperators.Location = new Point(0, 0);
			this.tvOperators.Name = "tvOperators";
			System.Windows.Forms.TreeNode[] nodes = new System.Windows.Forms.TreeNode[]
			{
				new System.Windows.Forms.TreeNode("Push", new System.Windows.Forms.TreeNode[]
				{
					new System.Windows.Forms.TreeNode("Sequence"),
					new System.Windows.Forms.TreeNode("Const"),
					new System.Windows.Forms.TreeNode("Note"),
					new System.Windows.Forms.TreeNode("Time"),
					new System.Windows.Forms.TreeNode("Current")
				}),
				new System.Windows.Forms.TreeNode("Oscillator", new System.Windows.Forms.TreeNode[]
				{
					new System.Windows.Forms.TreeNode("Sin"),
					new System.Windows.Forms.TreeNode("Saw"),
					new System.Windows.Forms.TreeNode("Noise"),
					new System.Windows.Forms.TreeNode("Exp"),
					new System.Windows.Forms.TreeNode("SinG"),
					new System.Windows.Forms.TreeNode("SawG")
				}),
				new System.Windows.Forms.TreeNode("Arithmetics", new System.Windows.Forms.TreeNode[]
				{
					new System.Windows.Forms.TreeNode("Add"),
					new System.Windows.Forms.TreeNode("Mul")
				}),
				new System.Windows.Forms.TreeNode("Filter", new System.Windows.Forms.TreeNode[]
				{
					new System.Windows.Forms.TreeNode("Lowpass"),
					new System.Windows.Forms.TreeNode("Highpass")
				}),
				new System.Windows.Forms.TreeNode("Others", new System.Windows.Forms.TreeNode[]
				{
					new System.Windows.Forms.TreeNode("ADSR"),
					new System.Windows.Forms.TreeNode("Pan"),
					new System.Windows.Forms.TreeNode("Echo"),
					new System.Windows.Forms.TreeNode("Compress")
				})
			};
			this.tvOperators.Nodes.AddRange(nodes);
			this.tvOperators.SelectedImageIndex = -1;
			this.tvOperators.Size = new Size(152, 468);
			this.tvOperators.TabIndex = 2;
			this.tvOperators.ItemDrag += this.tvOperators_ItemDrag;
			this.panelLeft.Controls.Add(this.tvOperators);
			this.panelLeft.Dock = DockStyle.Left;
			this.panelLeft.Location = new Point(0, 0);
			this.panelLeft.Name = "panelLeft";
			this.panelLeft.Size = new Size(152, 468);
			this.panelLeft.TabIndex = 3;
			this.pic.AllowDrop = true;
			this.pic.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.pic.BackColor = Color.White;
			this.pic.BorderStyle = BorderStyle.FixedSingle;
			this.pic.ContextMenu = this.contextMenu1;
			this.pic.Controls.Add(this.vScrollBar1);
			this.pic.Controls.Add(this.hScrollBar1);
			this.pic.Location = new Point(160, 8);
			this.pic.Name = "pic";
			this.pic.Size = new Size(576, 392);
			this.pic.TabIndex = 4;
			this.pic.MouseUp += this.pic_MouseUp;
			this.pic.Paint += this.pic_Paint;
			this.pic.DragDrop += this.pic_DragDrop;
			this.pic.DragOver += this.pic_DragOver;
			this.pic.MouseMove += this.pic_MouseMove;
			this.pic.MouseDown += this.pic_MouseDown;
			MenuItem[] items = new MenuItem[]
			{
				this.menuItemDelete
			};
			this.contextMenu1.MenuItems.AddRange(items);
			this.contextMenu1.Popup += this.contextMenu1_Popup;
			this.menuItemDelete.Index = 0;
			this.menuItemDelete.Text = "Delete";
			this.menuItemDelete.Click += this.menuItemDelete_Click;
			this.vScrollBar1.Dock = DockStyle.Right;
			this.vScrollBar1.Location = new Point(558, 0);
			this.vScrollBar1.Maximum = 500;
			this.vScrollBar1.Name = "vScrollBar1";
			this.vScrollBar1.Size = new Size(16, 374);
			this.vScrollBar1.TabIndex = 1;
			this.vScrollBar1.Scroll += this.panelScroll;
			this.hScrollBar1.Dock = DockStyle.Bottom;
			this.hScrollBar1.Location = new Point(0, 374);
			this.hScrollBar1.Maximum = 500;
			this.hScrollBar1.Name = "hScrollBar1";
			this.hScrollBar1.Size = new Size(574, 16);
			this.hScrollBar1.TabIndex = 0;
			this.hScrollBar1.Scroll += this.panelScroll;
			this.label1.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
			this.label1.Location = new Point(168, 432);
			this.label1.Name = "label1";
			this.label1.Size = new Size(48, 16);
			this.label1.TabIndex = 5;
			this.label1.Text = "Note:";
			this.label2.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
			this.label2.Location = new Point(312, 432);
			this.label2.Name = "label2";
			this.label2.Size = new Size(72, 16);
			this.label2.TabIndex = 6;
			this.label2.Text = "Note length:";
			this.cmbNote.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
			this.cmbNote.Location = new Point(216, 432);
			this.cmbNote.Name = "cmbNote";
			this.cmbNote.Size = new Size(80, 21);
			this.cmbNote.TabIndex = 7;
			this.cmbNote.TextChanged += this.cmbNote_TextChanged;
			this.cmbNoteLen.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
			this.cmbNoteLen.Location = new Point(384, 432);
			this.cmbNoteLen.Name = "cmbNoteLen";
			this.cmbNoteLen.Size = new Size(80, 21);
			this.cmbNoteLen.TabIndex = 8;
			this.cmbNoteLen.TextChanged += this.cmbNote_TextChanged;
			this.label3.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
			this.label3.Location = new Point(472, 408);
			this.label3.Name = "label3";
			this.label3.Size = new Size(64, 16);
			this.label3.TabIndex = 9;
			this.label3.Text = "Stack size:";
			this.dfStackSize.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
			this.dfStackSize.BorderStyle = BorderStyle.FixedSingle;
			this.dfStackSize.Location = new Point(536, 408);
			this.dfStackSize.Name = "dfStackSize";
			this.dfStackSize.ReadOnly = true;
			this.dfStackSize.Size = new Size(40, 20);
			this.dfStackSize.TabIndex = 10;
			this.dfStackSize.Text = "";
			this.label4.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
			this.label4.Location = new Point(168, 408);
			this.label4.Name = "label4";
			this.label4.Size = new Size(48, 16);
			this.label4.TabIndex = 11;
			this.label4.Text = "Volume:";
			this.label5.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
			this.label5.Location = new Point(312, 408);
			this.label5.Name = "label5";
			this.label5.Size = new Size(64, 16);
			this.label5.TabIndex = 13;
			this.label5.Text = "Amplitude:";
			this.dfAmplitude.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
			this.dfAmplitude.BorderStyle = BorderStyle.FixedSingle;
			this.dfAmplitude.Location = new Point(384, 408);
			this.dfAmplitude.Name = "dfAmplitude";
			this.dfAmplitude.ReadOnly = true;
			this.dfAmplitude.Size = new Size(40, 20);
			this.dfAmplitude.TabIndex = 14;
			this.dfAmplitude.Text = "";
			this.cmbVolume.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
			this.cmbVolume.Location = new Point(216, 404);
			this.cmbVolume.Name = "cmbVolume";
			this.cmbVolume.Size = new Size(80, 21);
			this.cmbVolume.TabIndex = 15;
			this.cmbVolume.TextChanged += this.cmbNote_TextChanged;
			this.AcceptButton = this.btnPlay;
			this.AutoScaleBaseSize = new Size(5, 13);
			this.CancelButton = this.btnClose;
			this.ClientSize = new Size(744, 468);
			base.Controls.Add(this.cmbVolume);
			base.Controls.Add(this.dfAmplitude);
			base.Controls.Add(this.dfStackSize);
			base.Controls.Add(this.label5);
			base.Controls.Add(this.label4);
			base.Controls.Add(this.label3);
			base.Controls.Add(this.cmbNoteLen);
			base.Controls.Add(this.cmbNote);
			base.Controls.Add(this.label2);
			base.Controls.Add(this.label1);
			base.Controls.Add(this.pic);
			base.Controls.Add(this.panelLeft);
			base.Controls.Add(this.btnClose);
			base.Controls.Add(this.btnPlay);
			this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
			base.Name = "InstrumentEditor";
			base.ShowInTaskbar = false;
			base.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Edit Instrument";
			base.Load += this.InstrumentEditor_Load;
			base.Closed += this.InstrumentEditor_Closed;
			this.panelLeft.ResumeLayout(false);
			this.pic.ResumeLayout(false);
			base.ResumeLayout(false);
		}

		private void btnClose_Click(object sender, EventArgs e)
		{
			base.Close();
		}

		private void tvOperators_ItemDrag(object sender, ItemDragEventArgs e)
		{
			// Only child nodes are dragged; category nodes such as "Push" have no parent and
			// cannot be dropped.
			if (e.Button == MouseButtons.Left && (e.Item as System.Windows.Forms.TreeNode).Parent != null)
			{
				base.DoDragDrop(e.Item, DragDropEffects.Move);
			}
		}

		private void pic_DragOver(object sender, DragEventArgs e)
		{
            e.Effect = DragDropEffects.Move;
			// Any payload other than a TreeNode is refused.
			if (e.Data.GetData(typeof(System.Windows.Forms.TreeNode)) == null)
			{
                e.Effect = DragDropEffects.None;
			}
		}

		private void RedrawWorkingArea()
		{
			// Update after Invalidate repaints the panel at once instead of waiting for the
			// message queue.
			this.pic.Invalidate();
			this.pic.Update();
		}

		private void contextMenu1_Popup(object sender, EventArgs e)
		{
			this.menuItemDelete.Enabled = this.focusedOper >= 0 || this.focusedLine >= 0;
		}

		private void InstrumentEditor_Closed(object sender, EventArgs e)
		{
			InstrumentEditor.lastWinPos = base.Location;
			InstrumentEditor.lastWinSize = base.Size;
		}

		private void InstrumentEditor_Load(object sender, EventArgs e)
		{
			// A zero width or height means no editor has closed yet, so the first one keeps its
			// centred start position.
			if (InstrumentEditor.lastWinSize.Width != 0 && InstrumentEditor.lastWinSize.Height != 0)
			{
				base.Location = InstrumentEditor.lastWinPos;
				base.Size = InstrumentEditor.lastWinSize;
			}
		}

        private unsafe void cmbNote_TextChanged(object sender, EventArgs e)
		{
            ComboBox cb = (sender as System.Windows.Forms.ComboBox);
			// Text that cannot be parsed, such as a half-typed number, is ignored, and the
			// instrument keeps its previous value.
			try
			{
				sbyte comboStreamValue = this.GetComboStreamValue(cb);
                // Note, note length and volume share this handler, each writing its own field of
                // the instrument.
                if (cb == this.cmbNote)
				{
					this.ins->note = comboStreamValue;
				}
				if (cb == this.cmbNoteLen)
				{
					this.ins->noteLen = comboStreamValue;
				}
				if (cb == this.cmbVolume)
				{
					this.ins->volume = comboStreamValue;
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Both scroll bars share this handler and only trigger a repaint.
		/// </summary>
		private void panelScroll(object sender, ScrollEventArgs e)
		{
			this.RedrawWorkingArea();
		}
	}
}
