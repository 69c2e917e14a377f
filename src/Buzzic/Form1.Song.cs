/*
 * Edits the song: the instrument list shown as text boxes, and the sequence grid, where each
 * column is a sequence of 256 rows and each cell holds 0 for empty or a pattern number plus one.
 * Adding and removing instruments or sequences changes the shared Module tables and then rebuilds
 * or redraws the views. A stream value below zero names sequence -1-v, so removing a sequence
 * passes that value through RemoveSeq for every instrument's streams and Sequence operations.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Buzzic
{
	public partial class Form1
	{
		unsafe private void menuItem7_Click(object sender, System.EventArgs e)
		{
			if(Module.g_instrumentCount >= Module.MAX_INSTRUMENTS)
				return;

			Instrument* ins = Module.g_instruments + Module.g_instrumentCount;
			*ins = new Instrument();
			Module.SetInstrumentName(ins,"Instrument " + (Module.g_instrumentCount+1));
			// New instruments start with non-negative stream values, not sequence references: note
			// 45, length 4, volume 100.
			ins->note = 45;
			ins->noteLen = 4;
			ins->volume = 100;
			Module.g_instrumentCount++;
			RebuildInstrumentBoxes();
		}

		unsafe private void menuItem8_Click(object sender, System.EventArgs e)
		{
			for(int i=0;i<groupBoxInstruments.Controls.Count;++i)
				if(groupBoxInstruments.Controls[i].Focused)
				{
					int ins = Convert.ToInt32(groupBoxInstruments.Controls[i].Tag);
					// Later instruments shift down one slot to close the gap left at index ins.
					for(int k = ins; k < Module.g_instrumentCount-1; k++)
						Module.g_instruments[k] = Module.g_instruments[k+1];
					Module.g_instrumentCount--;
					RebuildInstrumentBoxes();
					break;
				}
		}

		unsafe private void SwapInstruments(int a, int b)
		{
			Instrument t = Module.g_instruments[a];
			Module.g_instruments[a] = Module.g_instruments[b];
			Module.g_instruments[b] = t;
			RebuildInstrumentBoxes();
			// The boxes are added last instrument first, so box b sits at count-1-b.
			groupBoxInstruments.Controls[Module.g_instrumentCount-1-b].Focus();
		}

		/// <summary>
		/// One box per instrument, top to bottom; Tag is the instrument index.
		/// </summary>
		unsafe private void RebuildInstrumentBoxes()
		{
			// Disposing a box also takes it out of Controls, so the loop ends once all of them are
			// gone.
			while(groupBoxInstruments.Controls.Count > 0)
				groupBoxInstruments.Controls[0].Dispose();

			// Dock Top puts the last added box topmost.
			for(int i = Module.g_instrumentCount-1; i >= 0; i--)
			{
				TextBox tb = new TextBox();
				tb.Dock = DockStyle.Top;
				tb.Tag = i;
				tb.Text = Module.GetInstrumentName(Module.g_instruments + i);
				tb.TextChanged += new EventHandler(instrumentBox_TextChanged);
				groupBoxInstruments.Controls.Add(tb);
			}
		}

		unsafe private void instrumentBox_TextChanged(object sender, System.EventArgs e)
		{
			TextBox tb = sender as TextBox;
			Module.SetInstrumentName(Module.g_instruments + (int)tb.Tag,tb.Text);
		}

		// Small enough that "Sequence N" fits a column; longer names are cut at its edge.
		private Font nameFont = new Font(Control.DefaultFont.FontFamily,7f);

		private void panelByte_Paint(object sender, PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			Font font = panelByte.Font;
			int x0 = Math.Min(selectionStart.X,selectionEnd.X), x1 = Math.Max(selectionStart.X,selectionEnd.X);
			int y0 = Math.Min(selectionStart.Y,selectionEnd.Y), y1 = Math.Max(selectionStart.Y,selectionEnd.Y);
			// Visible columns: the first is the row numbers, the others sequences from byteScrollHor on.
			int cols = Math.Min(panelByte.Width/CELL_X+1,Module.g_byteSequencesCount-byteScrollHor.Value+1);

			for(int c = 1; c < cols; c++)
			{
				g.SetClip(new Rectangle(c*CELL_X,0,CELL_X,CELL_Y));
				g.DrawString(byteSequenceNames[c+byteScrollHor.Value-1],nameFont,Brushes.Black,c*CELL_X,1);
				g.ResetClip();
				g.DrawLine(Pens.Silver,c*CELL_X,0,c*CELL_X,panelByte.Height);
			}
			g.DrawLine(Pens.Silver,0,CELL_Y,panelByte.Width,CELL_Y);

			// Panel row 0 holds the names, so panel row r shows sequence row r+byteScroll.Value-1,
			// stopping after row 255.
			for(int r = 1; r*CELL_Y < panelByte.Height && r+byteScroll.Value <= 256; r++)
			{
				int row = r+byteScroll.Value-1, y = r*CELL_Y;

				// -1 / 16 is 0, so the sign is checked first.
				if(playingStep >= 0 && row == playingStep/16)
					g.FillRectangle(Brushes.PaleGreen,0,y,panelByte.Width,CELL_Y);
				// The row-number cell turns blue for rows inside the play range.
				if(row >= startSeq && row <= endSeq)
					g.FillRectangle(Brushes.LightSkyBlue,0,y,CELL_X,CELL_Y);
				g.DrawString(row.ToString(),font,Brushes.Black,2,y);

				for(int c = 1; c < cols; c++)
				{
					int seq = c+byteScrollHor.Value-1, x = c*CELL_X;
					sbyte cell = Module.g_byteSequences[seq][row];

					if(seq >= x0 && seq <= x1 && row >= y0 && row <= y1)
						g.FillRectangle(Brushes.LightGray,x+1,y,CELL_X-1,CELL_Y);
					// A cell value k above zero shows the key of pattern k-1.
					if(cell > 0)
						g.DrawString(GetPatternKey(cell-1).ToString(),font,Brushes.Black,x+2,y);
					if(seq == byteFocus.X && row == byteFocus.Y)
						g.DrawRectangle(Pens.Red,x,y,CELL_X-1,CELL_Y-1);
				}
			}
		}

		private void btnAddByteSequence_Click(object sender, System.EventArgs e)
		{
			int n = Module.g_byteSequencesCount;
			if(n >= Module.MAX_SEQUENCES)
				return;

			// A removed sequence's cells stay behind in its slot.
			Array.Clear(Module.g_byteSequences[n],0,256);
			byteSequenceNames[n] = "Sequence " + (n+1);
			Module.g_byteSequencesCount++;
			RedrawByteSequences();
		}

		unsafe private void btnRemoveByteSequence_Click(object sender, System.EventArgs e)
		{
			int s = byteFocus.X, n = Module.g_byteSequencesCount;
			if(s < 0)
				return;

			sbyte[] removed = Module.g_byteSequences[s];
			Array.Copy(Module.g_byteSequences,s+1,Module.g_byteSequences,s,n-1-s);
			Array.Copy(byteSequenceNames,s+1,byteSequenceNames,s,n-1-s);
			// The removed array moves to the freed last slot, so that slot still holds an array
			// for a later add.
			Module.g_byteSequences[n-1] = removed;
			Module.g_byteSequencesCount--;

			// r is the stream value that named sequence s.
			SByte r = (SByte)(-1-s);
			for(int i = 0; i < Module.g_instrumentCount; i++)
			{
				Instrument* ins = Module.g_instruments + i;
				RemoveSeq(&ins->note,r);
				RemoveSeq(&ins->noteLen,r);
				RemoveSeq(&ins->volume,r);
				for(int k = 0; k < ins->opCount; k++)
				{
					Operation* op = Module.GetOperation(ins,k);
					// A Sequence operation keeps its stream value as a float.
					if(op->type == 0)
					{
						SByte v = (SByte)op->param[0];
						RemoveSeq(&v,r);
						op->param[0] = v;
					}
				}
			}

			// Focus stays on the same index or moves to the new last sequence: with n 3 and s 2 it
			// becomes 1, and removing the only sequence leaves -1.
			byteFocus.X = Math.Min(s,n-2);
			selectionStart = selectionEnd = byteFocus;
			RedrawByteSequences();
		}

		private void panelByte_KeyPress(object sender, KeyPressEventArgs e)
		{
			if(byteFocus.X < 0 || byteFocus.Y < 0)
				return;

			// Space clears the cell; a pattern's key stores its number plus one, and if keys
			// repeat the last pattern wins. Other keys are left unhandled.
			int v = e.KeyChar == ' ' ? 0 : -1;
			for(int k = 0; k < Module.g_bytePatternsCount; k++)
				if(GetPatternKey(k) == e.KeyChar)
					v = k+1;
			if(v < 0)
				return;

			Module.g_byteSequences[byteFocus.X][byteFocus.Y] = (sbyte)v;
			// Only a written pattern moves focus down, and never past row 255.
			if(v > 0 && byteFocus.Y < 255)
				byteFocus.Y++;
			selectionStart = selectionEnd = byteFocus;
			e.Handled = true;
			RedrawByteSequences();
		}

		private void InsertDeleteSeqRow(bool insert)
		{
			int y = byteFocus.Y;
			if(y < 0)
				return;

			// Acts at focus row y in every column of the selection.
			for(int s = Math.Max(Math.Min(selectionStart.X,selectionEnd.X),0); s <= Math.Max(selectionStart.X,selectionEnd.X); s++)
			{
				sbyte[] seq = Module.g_byteSequences[s];
				if(insert)
				{
					// Insert pushes rows y to 254 down one, dropping row 255; delete pulls the
					// rows below y up one and empties row 255.
					Array.Copy(seq,y,seq,y+1,255-y);
					seq[y] = 0;
				}
				else
				{
					Array.Copy(seq,y+1,seq,y,255-y);
					seq[255] = 0;
				}
			}
			RedrawByteSequences();
		}

		private void dfBPM_ValueChanged(object sender, System.EventArgs e)
		{
			// Four steps a beat.
			Module.g_stepLength = Module.SAMPLE_RATE*60/((int)dfBPM.Value*4);
			lblRowLen.Text = "Row: " + Module.g_stepLength + " samples";
		}
	}
}
