/*
 * Edits one byte pattern at a time as sixteen rows. Each row has a numeric value box in
 * panelPattern and a note-name box beside it in panelPatternNotes. The pattern combo box lists the
 * shared bytePatternNames, and RefreshPatterns refreshes every open editor owned by the same form
 * together. Entering a note takes two steps: KeyDown maps a keyboard key to a note number in
 * lastNoteGotFromNoteTextBox, then KeyPress writes that number into the matching value box and
 * redraws its name. Rows can be inserted or deleted by keyboard shortcut or double-click, which
 * shifts the rows below.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Buzzic
{
	/// <summary>
	/// Summary description for BytePatternsEditor.
	/// </summary>
	public partial class BytePatternsEditor : System.Windows.Forms.Form
	{
		/// <summary>
		/// Value boxes, indexed by row; each box's Tag holds the same row index so the handlers can
		/// find their row.
		/// </summary>
		TextBox[] tb;
		/// <summary>
		/// Note-name boxes, paired row for row with tb.
		/// </summary>
		TextBox[] tb1;
		bool suppressTextChange;
		/// <summary>
		/// Static, so every editor instance shares it; holds up to 64 names, of which the first
		/// Module.g_bytePatternsCount are listed in the combo box.
		/// </summary>
		public static string[] bytePatternNames = new string[64];
		int interpSelection;
		int[] interpSelectedBoxes;
		int interpPattern;
		int copiedPattern;
		/// <summary>
		/// Note number picked by tb1_KeyDown and used by tb1_KeyPress; -1 means the next key press
		/// clears the row.
		/// </summary>
		int lastNoteGotFromNoteTextBox;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Button btnInterpolate;
		private System.Windows.Forms.Label lblRem;
		private System.Windows.Forms.Button pbRename;
		private System.Windows.Forms.ContextMenu contextMenu1;
		private System.Windows.Forms.MenuItem menuItemCopyPattern;
		private System.Windows.Forms.MenuItem menuItemPastePattern;
		private System.Windows.Forms.Panel panelPatternNotes;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.NumericUpDown dfOctave;
		/// <summary>
		/// Set while the combo box items are rebuilt, so that selection events raised in the
		/// meantime do not refill the rows.
		/// </summary>
		bool suppressCurrentPatternChange;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cmbCurPattern;
        private System.Windows.Forms.Button btnAddPattern;
        private System.Windows.Forms.Button btnRemovePattern;
        private System.Windows.Forms.Panel panelPattern;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		public BytePatternsEditor()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			tb = new TextBox[16];
			tb1 = new TextBox[16];
			suppressTextChange = false;
			suppressCurrentPatternChange = false;
			interpSelection = -1;
			// -1 stands for no copied pattern, matching the index of an unselected combo box.
			copiedPattern = -1;
			interpSelectedBoxes = new int[2];
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void BytePatternsEditor_Load(object sender, System.EventArgs e)
		{
			TextBox tbx;

			// Rows are built from 15 down to 0 because controls docked to Top stack in reverse of
			// the order they are added, which leaves row 0 at the top.
			for(int i = 15; i >= 0; i--)
			{
				tbx = new TextBox();
				tbx.Dock = DockStyle.Top;
				panelPattern.Controls.Add(tbx);
				// Rows 0, 4, 8 and 12 are shaded to mark groups of four.
				if(i % 4 == 0)
				{
					tbx.BackColor = Color.FromArgb(240,240,240);
				}
				tbx.BorderStyle = BorderStyle.None;
				// Value boxes get tab indices 80 to 95 and note boxes 40 to 55, so Tab runs down
				// the note column before the value column.
				tbx.TabIndex = i + 80;
				tbx.Tag = i;
				tb[i] = tbx;
				tbx.TextChanged += new System.EventHandler(tb_TextChanged);
				tbx.KeyDown += new System.Windows.Forms.KeyEventHandler(tb_KeyDown);
				tbx.MouseDown += new System.Windows.Forms.MouseEventHandler(tb_MouseDown);
				tbx.DoubleClick += new System.EventHandler(tb_DoubleClick);

				tbx = new TextBox();
				tbx.Dock = DockStyle.Top;
				panelPatternNotes.Controls.Add(tbx);
				if(i % 4 == 0)
				{
					tbx.BackColor = Color.FromArgb(240,240,240);
				}
				tbx.BorderStyle = BorderStyle.None;
				tbx.TabIndex = i + 40;
				tbx.Tag = i;
				tb1[i] = tbx;
				tb1[i].KeyDown += new System.Windows.Forms.KeyEventHandler(this.tb1_KeyDown);
				tb1[i].KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tb1_KeyPress);
			}
			// Needs Owner to be set, since RefreshPatterns walks the owner's forms.
			RefreshPatterns(0);
		}

		/// <summary>
		/// Numbers below 1 give an empty string. Integer division rounds toward zero, so notes
		/// below 45 get their octave from a separate branch. With NOTES_PER_OCTAVE at 12, note 45
		/// gives octave 4 and index 45 - 48 + 3 = 0, so "C-4"; note 44 gives octave 3 - 0 = 3 and
		/// index 44 - 36 + 3 = 11, so "B-3".
		/// </summary>
		string GetNoteName(int n)
		{
			if(n < 1)
				return string.Empty;

			string[] nn;
			int oct, nnoct;

			nnoct = n - 45;
			oct = nnoct / Module.NOTES_PER_OCTAVE + 4;
			if(n < 45)
				oct = 3 - (44 - n) / Module.NOTES_PER_OCTAVE;
			if(oct < 0)
				return string.Empty;

			int curnote = n - oct * Module.NOTES_PER_OCTAVE + 3;
			if(curnote >= 0 && curnote <= 11)
			{
				nn = new String[Module.NOTES_PER_OCTAVE];
				nn[0] = "C-";
				nn[1] = "C#";
				nn[2] = "D-";
				nn[3] = "D#";
				nn[4] = "E-";
				nn[5] = "F-";
				nn[6] = "F#";
				nn[7] = "G-";
				nn[8] = "G#";
				nn[9] = "A-";
				nn[10] = "A#";
				nn[11] = "B-";
				return (nn[curnote] + Convert.ToString(oct));
			}
			else
				return	"???";
		}

		/// <summary>
		/// Text that is empty or not a number counts as 0 and so shows no name.
		/// </summary>
		void DisplayNoteName(int k)
		{
			int n;
			try
			{
				n = Convert.ToInt32(tb[k].Text);
			}
			catch(Exception)
			{
				n = 0;
			}
			tb1[k].Text = GetNoteName(n);
		}

		/// <summary>
		/// Deletes row k by copying each lower row up one, and row 15 becomes empty; with k = 3,
		/// rows 4..15 move to 3..14. Does nothing when no pattern is selected.
		/// </summary>
		void RemoveLine(int k)
		{
			if(cmbCurPattern.SelectedIndex >= 0)
			{
				for(int i = k; i < 15; i++)
				{
					tb[i].Text = tb[i + 1].Text;
				}
				tb[15].Text = string.Empty;
			}
		}

		/// <summary>
		/// Inserts an empty row at k by moving rows k..14 down one; the old text of row 15 is
		/// dropped. Does nothing when no pattern is selected.
		/// </summary>
		void AddLine(int k)
		{
			if(cmbCurPattern.SelectedIndex >= 0)
			{
				for(int i = 15; i > k; i--)
				{
					tb[i].Text = tb[i - 1].Text;
				}
				tb[k].Text = string.Empty;
			}
		}

		private void tb_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			int tabno = Convert.ToInt32(((TextBox)sender).Tag);

			// Movement wraps between rows 0 and 15.
			if(e.KeyValue == (int)Keys.Down)
			{
				tb[(tabno + 1) % 16].Focus();
				e.Handled = true;
			}
			if(e.KeyValue == (int)Keys.Up)
			{
				TextBox ttb;
				if(tabno > 0)
					ttb = tb[(tabno - 1) % 16];
				else
					ttb = tb[15];

				ttb.Focus();
				ttb.SelectAll();
				e.Handled = true;
			}
			if(e.KeyCode == Keys.D && e.Control == true)
			{
				RemoveLine(tabno);
				e.Handled = true;
			}
			if(e.KeyCode == Keys.I && e.Control == true)
			{
				AddLine(tabno);
				e.Handled = true;
			}
		}

		private void tb1_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			lastNoteGotFromNoteTextBox = -1;
			// Z to M together with S, D, G, H and J cover semitones 0 to 11, and Q to U together
			// with 2, 3, 5, 6 and 7 cover 12 to 23.
			Keys[] nk = new Keys[24];
			nk[0] = Keys.Z;
			nk[1] = Keys.S;
			nk[2] = Keys.X;
			nk[3] = Keys.D;
			nk[4] = Keys.C;
			nk[5] = Keys.V;
			nk[6] = Keys.G;
			nk[7] = Keys.B;
			nk[8] = Keys.H;
			nk[9] = Keys.N;
			nk[10] = Keys.J;
			nk[11] = Keys.M;
			nk[12] = Keys.Q;
			nk[13] = Keys.D2;
			nk[14] = Keys.W;
			nk[15] = Keys.D3;
			nk[16] = Keys.E;
			nk[17] = Keys.R;
			nk[18] = Keys.D5;
			nk[19] = Keys.T;
			nk[20] = Keys.D6;
			nk[21] = Keys.Y;
			nk[22] = Keys.D7;
			nk[23] = Keys.U;

			int tabno = Convert.ToInt32(((TextBox)sender).Tag);

			// Delete and Backspace clear the row.
			if(e.KeyValue == (int)Keys.Delete || e.KeyValue == (int)Keys.Back)
			{
				lastNoteGotFromNoteTextBox = -1;
				tb[tabno].Text = string.Empty;
				DisplayNoteName(tabno);
				e.Handled = true;
			}

			if(e.KeyValue == (int)Keys.Down)
			{
				tb1[(tabno + 1) % 16].Focus();
				e.Handled = true;
			}
			if(e.KeyValue == (int)Keys.Up)
			{
				TextBox ttb;
				if(tabno > 0)
					ttb = tb1[(tabno - 1) % 16];
				else
					ttb = tb1[15];

				ttb.Focus();
				ttb.SelectAll();
				e.Handled = true;
			}
			if(e.KeyCode == Keys.D && e.Control == true)
			{
				RemoveLine(tabno);
				// Else tb1_KeyPress would clear the row that moved up.
				e.SuppressKeyPress = true;
			}
			if(e.KeyCode == Keys.I && e.Control == true)
			{
				AddLine(tabno);
				e.Handled = true;
			}

			// Only a key not already handled above can enter a note.
			if(!e.Handled)
			{
				int octave = Convert.ToInt32(dfOctave.Value);
				for(int i = 0; i < 24; i++)
				{
					if((int)(nk[i]) == e.KeyValue)
					{
						// With octave 4 and NOTES_PER_OCTAVE at 12, Z gives 0 + 48 - 3 = 45, which
						// GetNoteName shows as "C-4". Results above 127 are clamped to 127.
						lastNoteGotFromNoteTextBox = i + octave * Module.NOTES_PER_OCTAVE - 3;
						if(lastNoteGotFromNoteTextBox > 127)
							lastNoteGotFromNoteTextBox = 127;
						e.Handled = true;
					}
				}
			}
		}

		/// <summary>
		/// Always swallows the character and rebuilds the row from lastNoteGotFromNoteTextBox, so a
		/// key that mapped to no note clears the row. The value is reset afterward so that each
		/// note is written once.
		/// </summary>
		private void tb1_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			e.Handled = true;
			TextBox ttb = sender as TextBox;

			ttb.Text = string.Empty;

			int tabno = Convert.ToInt32(ttb.Tag);
			if(lastNoteGotFromNoteTextBox < 0)
				tb[tabno].Text = string.Empty;
			else
				tb[tabno].Text = Convert.ToString(lastNoteGotFromNoteTextBox);
			DisplayNoteName(tabno);
			lastNoteGotFromNoteTextBox = -1;
		}

		/// <summary>
		/// Rebuilds the combo box and selects curValue when it is a valid index; otherwise it
		/// selects the previous selection, clamped to the new count. For example, with item 4 of 5
		/// selected and the list shrunk to 4, a curValue of -1 selects item 3.
		/// </summary>
		public void RefreshFormPatterns(int curValue)
		{
			suppressCurrentPatternChange = true;

			int tot = cmbCurPattern.SelectedIndex;
			cmbCurPattern.Items.Clear();
			for(int i = 0; i < Module.g_bytePatternsCount; i++)
				cmbCurPattern.Items.Add(bytePatternNames[i]);

			suppressCurrentPatternChange = false;
			if(tot >= cmbCurPattern.Items.Count) tot = cmbCurPattern.Items.Count - 1;
			if(curValue >= 0 && curValue < cmbCurPattern.Items.Count)
				cmbCurPattern.SelectedIndex = curValue;
			else
				cmbCurPattern.SelectedIndex = tot;

			FillPatternTextBoxes();
		}

		public void RefreshPatterns(int curValue)
		{
			// Owner must be non-null. Every BytePatternsEditor it owns, this one included if
			// owned, is refreshed so that all of them show the same names.
			Form f = Owner;

			for(int i = 0; i < f.OwnedForms.Length; i++)
			{
				BytePatternsEditor bpe = f.OwnedForms[i] as BytePatternsEditor;
				if(bpe != null)
					bpe.RefreshFormPatterns(curValue);
			}
		}

		/// <summary>
		/// Refills the rows for the newly chosen pattern, unless the list is being rebuilt.
		/// </summary>
		private void cmbCurPattern_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(suppressCurrentPatternChange)
				return;
			FillPatternTextBoxes();
		}

		/// <summary>
		/// ProcessCmdKey sees Escape before the focused text box does, so Escape closes the form
		/// from any row.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			if(keyData == Keys.Escape)
			{
				Close();
				return true;
			}
			return base.ProcessCmdKey (ref msg, keyData);
		}

		private void pbRename_Click(object sender, System.EventArgs e)
		{
			if(cmbCurPattern.SelectedIndex >= 0)
			{
				GetValueForm rname = new GetValueForm();
				rname.Text = "Enter pattern name";
				rname.dfValue.Text = cmbCurPattern.Text;
				
				// GetValueForm returns OK only with non-empty text, so a stored name is never
				// empty; passing -1 keeps each editor's current selection.
				if(DialogResult.Cancel != rname.ShowDialog(null))
				{
					bytePatternNames[cmbCurPattern.SelectedIndex] = rname.dfValue.Text;
					RefreshPatterns(-1);
				}
			}
		}

		private void menuItemCopyPattern_Click(object sender, System.EventArgs e)
		{
			// Only the index is kept, not the row contents.
			copiedPattern = cmbCurPattern.SelectedIndex;
		}

		/// <summary>
		/// Ctrl+double-click deletes the row; a plain double-click inserts an empty row in its
		/// place and pushes it down.
		/// </summary>
		private void tb_DoubleClick(object sender, System.EventArgs e)
		{
			int tabno = Convert.ToInt32(((TextBox)sender).Tag);

			if( (ModifierKeys & Keys.Control) > 0 )
				RemoveLine(tabno);
			else
				AddLine(tabno);
		}


	}
}
