using System;
using System.Drawing;
using System.Windows.Forms;

namespace Buzzic
{
	public partial class BytePatternsEditor
	{
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.label1 = new System.Windows.Forms.Label();
			this.cmbCurPattern = new System.Windows.Forms.ComboBox();
			this.btnAddPattern = new System.Windows.Forms.Button();
			this.btnRemovePattern = new System.Windows.Forms.Button();
			this.pbRename = new System.Windows.Forms.Button();
			this.btnInterpolate = new System.Windows.Forms.Button();
			this.label4 = new System.Windows.Forms.Label();
			this.dfOctave = new System.Windows.Forms.NumericUpDown();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.panelPattern = new System.Windows.Forms.Panel();
			this.panelPatternNotes = new System.Windows.Forms.Panel();
			this.lblRem = new System.Windows.Forms.Label();
			this.contextMenu1 = new System.Windows.Forms.ContextMenu();
			this.menuItemCopyPattern = new System.Windows.Forms.MenuItem();
			this.menuItemPastePattern = new System.Windows.Forms.MenuItem();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			((System.ComponentModel.ISupportInitialize)(this.dfOctave)).BeginInit();
			this.SuspendLayout();
			this.label1.Location = new System.Drawing.Point(8, 12);
			this.label1.Size = new System.Drawing.Size(56, 16);
			this.label1.Text = "Pattern:";
			this.cmbCurPattern.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbCurPattern.Location = new System.Drawing.Point(64, 8);
			this.cmbCurPattern.Size = new System.Drawing.Size(208, 21);
			this.cmbCurPattern.SelectedIndexChanged += new System.EventHandler(this.cmbCurPattern_SelectedIndexChanged);
			this.btnAddPattern.Location = new System.Drawing.Point(8, 36);
			this.btnAddPattern.Size = new System.Drawing.Size(56, 24);
			this.btnAddPattern.Text = "Add";
			this.toolTip1.SetToolTip(this.btnAddPattern, "Add a pattern");
			this.btnAddPattern.Click += new System.EventHandler(this.btnAddPattern_Click);
			this.btnRemovePattern.Location = new System.Drawing.Point(68, 36);
			this.btnRemovePattern.Size = new System.Drawing.Size(60, 24);
			this.btnRemovePattern.Text = "Remove";
			this.toolTip1.SetToolTip(this.btnRemovePattern, "Remove the pattern; the sequences follow");
			this.btnRemovePattern.Click += new System.EventHandler(this.btnRemovePattern_Click);
			this.pbRename.Location = new System.Drawing.Point(132, 36);
			this.pbRename.Size = new System.Drawing.Size(60, 24);
			this.pbRename.Text = "Rename";
			this.toolTip1.SetToolTip(this.pbRename, "Rename the pattern");
			this.pbRename.Click += new System.EventHandler(this.pbRename_Click);
			this.btnInterpolate.Location = new System.Drawing.Point(196, 36);
			this.btnInterpolate.Size = new System.Drawing.Size(76, 24);
			this.btnInterpolate.Text = "Interpolate";
			this.toolTip1.SetToolTip(this.btnInterpolate, "Fill the rows between the two Shift+clicked values");
			this.btnInterpolate.Click += new System.EventHandler(this.btnInterpolate_Click);
			this.label4.Location = new System.Drawing.Point(8, 70);
			this.label4.Size = new System.Drawing.Size(48, 16);
			this.label4.Text = "Octave:";
			this.dfOctave.Location = new System.Drawing.Point(64, 66);
			this.dfOctave.Maximum = 8;
			this.dfOctave.Size = new System.Drawing.Size(48, 20);
			this.dfOctave.Value = 4;
			this.label2.Location = new System.Drawing.Point(8, 94);
			this.label2.Size = new System.Drawing.Size(128, 16);
			this.label2.Text = "Values:";
			this.label3.Location = new System.Drawing.Point(144, 94);
			this.label3.Size = new System.Drawing.Size(128, 16);
			this.label3.Text = "Notes:";
			this.panelPattern.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panelPattern.ContextMenu = this.contextMenu1;
			this.panelPattern.Location = new System.Drawing.Point(8, 112);
			this.panelPattern.Size = new System.Drawing.Size(128, 236);
			this.panelPatternNotes.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panelPatternNotes.ContextMenu = this.contextMenu1;
			this.panelPatternNotes.Location = new System.Drawing.Point(144, 112);
			this.panelPatternNotes.Size = new System.Drawing.Size(128, 236);
			this.lblRem.Location = new System.Drawing.Point(8, 354);
			this.lblRem.Size = new System.Drawing.Size(264, 42);
			this.lblRem.Text = "Notes: Z-M, Q-U; Ctrl+I / Ctrl+D: insert / delete row; Shift+click: mark for interpolation";
			this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.menuItemCopyPattern, this.menuItemPastePattern});
			this.menuItemCopyPattern.Text = "Copy pattern";
			this.menuItemCopyPattern.Click += new System.EventHandler(this.menuItemCopyPattern_Click);
			this.menuItemPastePattern.Text = "Paste pattern";
			this.menuItemPastePattern.Click += new System.EventHandler(this.menuItemPastePattern_Click);
			this.ClientSize = new System.Drawing.Size(280, 402);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.label1, this.cmbCurPattern, this.btnAddPattern, this.btnRemovePattern, this.pbRename, this.btnInterpolate,
				this.label4, this.dfOctave, this.label2, this.label3, this.panelPattern, this.panelPatternNotes, this.lblRem});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.ShowInTaskbar = false;
			this.Text = "Byte patterns";
			this.Load += new System.EventHandler(this.BytePatternsEditor_Load);
			((System.ComponentModel.ISupportInitialize)(this.dfOctave)).EndInit();
			this.ResumeLayout(false);
		}

		private void FillPatternTextBoxes()
		{
			int k = cmbCurPattern.SelectedIndex;

			suppressTextChange = true;
			for(int i = 0; i < 16; i++)
			{
				// A 0 row shows as an empty box.
				tb[i].Text = k < 0 || Module.g_bytePatterns[k][i] == 0 ? string.Empty : Convert.ToString(Module.g_bytePatterns[k][i]);
				DisplayNoteName(i);
			}
			suppressTextChange = false;
			ShowMarks();
		}

		/// <summary>
		/// Colours the marked value boxes while their pattern is shown; the others take their note
		/// box's colour, which keeps the shading of every fourth row.
		/// </summary>
		void ShowMarks()
		{
			for(int i = 0; i < 16; i++)
			{
				bool marked = interpPattern == cmbCurPattern.SelectedIndex && Array.IndexOf(interpSelectedBoxes, i, 0, interpSelection + 1) >= 0;
				tb[i].BackColor = marked ? Color.LightSkyBlue : tb1[i].BackColor;
			}
		}

		private void tb_TextChanged(object sender, System.EventArgs e)
		{
			int k = cmbCurPattern.SelectedIndex;
			int n;

			if(suppressTextChange || k < 0)
				return;
			int tabno = Convert.ToInt32(((TextBox)sender).Tag);
			// Empty or non-numeric text stores 0.
			if(!int.TryParse(tb[tabno].Text, out n))
				n = 0;
			Module.g_bytePatterns[k][tabno] = (sbyte)Math.Max(0, Math.Min(127, n));
			tb1[tabno].Text = GetNoteName(Module.g_bytePatterns[k][tabno]);
		}

		private void tb_MouseDown(object sender, MouseEventArgs e)
		{
			if((ModifierKeys & Keys.Shift) == 0 || cmbCurPattern.SelectedIndex < 0)
				return;
			// A third mark, or one in another pattern, starts a new pair.
			if(interpSelection == 1 || interpPattern != cmbCurPattern.SelectedIndex)
				interpSelection = -1;
			interpSelection++;
			interpSelectedBoxes[interpSelection] = Convert.ToInt32(((TextBox)sender).Tag);
			interpPattern = cmbCurPattern.SelectedIndex;
			ShowMarks();
		}

		private void btnInterpolate_Click(object sender, System.EventArgs e)
		{
			if(interpSelection < 1)
				return;
			int a = Math.Min(interpSelectedBoxes[0], interpSelectedBoxes[1]);
			int b = Math.Max(interpSelectedBoxes[0], interpSelectedBoxes[1]);
			sbyte[] p = Module.g_bytePatterns[interpPattern];
			for(int i = a + 1; i < b; i++)
				p[i] = (sbyte)Math.Round(p[a] + (p[b] - p[a]) * (i - a) / (double)(b - a));
			FillPatternTextBoxes();
		}

		private void btnAddPattern_Click(object sender, System.EventArgs e)
		{
			if(Module.g_bytePatternsCount >= bytePatternNames.Length)
				return;
			int k = Module.g_bytePatternsCount++;
			Array.Clear(Module.g_bytePatterns[k], 0, 16);
			bytePatternNames[k] = "Pattern " + k;
			RefreshPatterns(k);
		}

		private void btnRemovePattern_Click(object sender, System.EventArgs e)
		{
			int k = cmbCurPattern.SelectedIndex;

			if(k < 0)
				return;
			for(int i = k; i < Module.g_bytePatternsCount - 1; i++)
			{
				Array.Copy(Module.g_bytePatterns[i + 1], Module.g_bytePatterns[i], 16);
				bytePatternNames[i] = bytePatternNames[i + 1];
			}
			Module.g_bytePatternsCount--;
			// Cells hold pattern number + 1: those of the removed pattern empty, later ones follow
			// their pattern down, so the song plays as before.
			for(int s = 0; s < Module.g_byteSequencesCount; s++)
			{
				sbyte[] seq = Module.g_byteSequences[s];
				for(int r = 0; r < 256; r++)
				{
					if(seq[r] == k + 1)
						seq[r] = 0;
					else if(seq[r] > k + 1)
						seq[r]--;
				}
			}
			RefreshPatterns(-1);
			// Mono's Owner.Refresh() repaints only the form's direct children, not the nested grid.
			((Form1)Owner).RedrawByteSequences();
		}

		private void menuItemPastePattern_Click(object sender, System.EventArgs e)
		{
			if(copiedPattern < 0 || cmbCurPattern.SelectedIndex < 0)
				return;
			Array.Copy(Module.g_bytePatterns[copiedPattern], Module.g_bytePatterns[cmbCurPattern.SelectedIndex], 16);
			FillPatternTextBoxes();
		}
	}
}
