/*
 * Defines the CREATE_MIDI_FILE symbol, then holds the main editor form's handlers for the sequence
 * grid, playback, menus and analyzer windows. Mouse handlers turn pixel positions into grid cells
 * using the fixed cell size and both scroll bars, store the result in shared Point fields, and
 * repaint the grid at once. Play starts PlayThreadProc on a worker thread; the UI asks it to end
 * by setting stopPlaying and waits with Join, both from the Play button and when the form closes.
 * Instruments must recompile successfully before playback or code generation begins.
 */
#define CREATE_MIDI_FILE


using System;
using System.Drawing;
using System.Threading;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace Buzzic
{
	unsafe public partial class Form1 : System.Windows.Forms.Form
	{
		#region form stuff
		/// <summary>
		/// Column width in pixels; grid column 0 is the row-label column, which is why indexes
		/// subtract 1, e.g. X=130 gives 130/60=2, minus 1, so sequence 1 with no horizontal scroll.
		/// </summary>
		private const int CELL_X=60;
		/// <summary>
		/// Row height in pixels; screen row 0 is the header, so Y=40 gives 40/16=2, minus 1, plus
		/// byteScroll.Value.
		/// </summary>
		private const int CELL_Y=16;
		/// <summary>
		/// startSeq and endSeq are a row range set by left and right clicks in the label column;
		/// MouseDown keeps endSeq &gt;= startSeq.
		/// </summary>
		private int startSeq;
		private int endSeq;
		/// <summary>
		/// Cell under the last mouse-down: X is a sequence index, or -1 for the label column; Y is
		/// a row capped at 255.
		/// </summary>
		private Point byteFocus;
		/// <summary>
		/// (-1,-1) means no drag is in progress; MouseMove anchors a new selection when it sees
		/// this.
		/// </summary>
		private Point selectionDragStart;
		private Point selectionStart;
		private Point selectionEnd;
		private string[] byteSequenceNames;
		/// <summary>
		/// Written by the UI thread and read by the play thread; it is set true before any Join on
		/// that thread.
		/// </summary>
		private bool stopPlaying;
		private string currentFile;
		/// <summary>
		/// Null while nothing plays; when set, btnPlay acts as a stop button.
		/// </summary>
		private Thread playThread;
		private float maxSampleVol;
		private float maxMasterVol;
		private FreqAnalyzer freqAnalyzer;
		private OutputAnalyzer outAnalyzer;
		private bool writeToWAV;
		private int wavSize;
		private System.Windows.Forms.Button btnPlay;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.SaveFileDialog saveFileDialog1;
		private System.Windows.Forms.MenuItem menuItem10;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.CheckBox cbLooping;
		private System.Windows.Forms.MenuItem menuItem11;
		private System.Windows.Forms.MenuItem menuItem12;
		private System.Windows.Forms.MenuItem menuItem13;
		private System.Windows.Forms.MenuItem menuItem14;
		private System.Windows.Forms.Label lblSoundInfo;
		private System.Windows.Forms.MenuItem menuItem15;
		private System.Windows.Forms.MenuItem menuItem16;
		private System.Windows.Forms.MenuItem menuItemFreqAn;
		private System.Windows.Forms.MenuItem menuItemAnOut;
		private System.Windows.Forms.MenuItem menuItem17;
		private System.Windows.Forms.MenuItem menuItem18;
		private System.Windows.Forms.HScrollBar byteScrollHor;
		private System.Windows.Forms.MenuItem menuItem19;
		private System.Windows.Forms.MenuItem menuItem20;
		private System.Windows.Forms.MenuItem menuItem21;
		private System.Windows.Forms.MenuItem menuItem22;
		private System.Windows.Forms.MenuItem menuItem23;
		private System.Windows.Forms.MenuItem menuItem24;
		private System.Windows.Forms.MenuItem menuItem25;
		private System.Windows.Forms.MenuItem menuItem26;
		private System.Windows.Forms.MenuItem menuItem27;
		private System.Windows.Forms.SaveFileDialog saveFileDialog2;
		private System.Windows.Forms.Label lblWAVWrite;
		private System.Windows.Forms.VScrollBar byteScroll;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.Panel panelInstruments;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.Panel panelSequences;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.MenuItem menuItem8;
		private System.Windows.Forms.MenuItem menuItem9;
		private System.Windows.Forms.GroupBox groupBoxInstruments;
		private System.Windows.Forms.Timer timer1;
		private System.Windows.Forms.Panel panelToolBar;
		private System.Windows.Forms.GroupBox groupBoxSequences;
		private System.Windows.Forms.Label lblBPM;
		private System.Windows.Forms.NumericUpDown dfBPM;
		private System.Windows.Forms.Label lblVolume;
		private System.Windows.Forms.HScrollBar sbVolume;
		private System.Windows.Forms.Panel panelByteStreams;
		private System.Windows.Forms.Panel panelByte;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Button btnBytePatterns;
		private System.Windows.Forms.Button btnRemoveByteSequence;
		private System.Windows.Forms.Button btnAddByteSequence;
		private System.Windows.Forms.Label lblBytePatterns;
		private System.Windows.Forms.Label lblRowLen;
		private System.ComponentModel.IContainer components;
		
		private void menuItem2_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void Form1_Load(object sender, System.EventArgs e)
		{
			// Sets only the UI thread's culture to invariant, so numbers format and parse the same
			// whatever the user's locale.
			Thread.CurrentThread.CurrentCulture=System.Globalization.CultureInfo.InvariantCulture;

			// Runs the BPM handler once with null args so state derived from BPM matches the
			// control's starting value.
			dfBPM_ValueChanged(this,null);
		}

		private void menuItem9_Click(object sender, System.EventArgs e)
		{
			// global variable editing
			for(int i=0;i<groupBoxInstruments.Controls.Count;++i)
				if(groupBoxInstruments.Controls[i].Focused)
				{
					// The Tag of the focused instrument text box holds its instrument index; only
					// the first focused control is used.
					InstrumentEditor ie = new InstrumentEditor(Convert.ToInt32((groupBoxInstruments.Controls[i] as TextBox).Tag),byteSequenceNames);
					ie.ShowDialog();
					break;
				}
		}

		internal void RedrawByteSequences()
		{
			// Invalidate followed by Update paints synchronously, so scrolling and drag feedback
			// show without waiting for the message queue.
			panelByte.Invalidate();
			panelByte.Update();
		}

		private void byteScroll_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
		{
			RedrawByteSequences();
		}

		private void panelByte_Resize(object sender, System.EventArgs e)
		{
			RedrawByteSequences();
		}

		private void panelByte_MouseDown(object sender, MouseEventArgs e)
		{
			Point NowhereFocus = new Point(-1,-1);
			selectionDragStart = NowhereFocus;
			// This first pass ignores horizontal scroll, so -1 means the click fell in the label
			// column; a header click gives row byteScroll.Value-1.
			byteFocus.X = e.X/CELL_X-1;
			byteFocus.Y = Math.Min(e.Y/CELL_Y+byteScroll.Value-1,255);

			// Only clicks in the label column below the header change the row range.
			if(byteFocus.X == -1 && byteFocus.Y >= 0)
			{
				// row-mode
				if(e.Button == MouseButtons.Left)
					startSeq = byteFocus.Y;

				if(e.Button == MouseButtons.Right)
					endSeq = byteFocus.Y;

				// E.g. startSeq 10 and a right-click on row 4 gives endSeq 4, which is raised to
				// 10.
				if(startSeq > endSeq)
					endSeq = startSeq;
			}

			// full cube selection
			byteFocus.X = e.X/CELL_X+byteScrollHor.Value-1;

			// X is recomputed with horizontal scroll and clamped to the last sequence; anything
			// negative, including every click when there are no sequences, becomes -1.
			if(byteFocus.X >= Module.g_byteSequencesCount)
				byteFocus.X = Module.g_byteSequencesCount-1;

			if(byteFocus.X < 0)
				byteFocus.X = -1;

			// A click collapses the selection to the single focused cell.
			selectionStart = selectionEnd = byteFocus;

			RedrawByteSequences();

			// Gives the panel keyboard focus so its KeyDown handler receives Ctrl+Insert and
			// Ctrl+Delete.
			panelByte.Focus();
		}

		private void panelByte_KeyDownEventHandler(object sender, KeyEventArgs e)
		{
			if(e.KeyCode == Keys.Delete && e.Control)
				InsertDeleteSeqRow(false/*delete*/);

			if(e.KeyCode == Keys.Insert && e.Control)
				InsertDeleteSeqRow(true/*insert*/);
		}

		/// <summary>
		/// Clears a value equal to r and raises any value below r by one, e.g. with r=-3: -3
		/// becomes 0, -5 becomes -4, 2 stays.
		/// </summary>
		unsafe private void RemoveSeq(SByte* v, SByte r)
		{
			// clear
			if(*v == r)
				*v = 0;

			// correct
			if(*v < r)
				*v=(SByte)(*v+1);
		}

		private void btnBytePatterns_Click(object sender, System.EventArgs e)
		{
			BytePatternsEditor bpe = new BytePatternsEditor();
			bpe.Owner=this;
			bpe.Show();
		}

		/// <summary>
		/// Maps 0-9 to '0'-'9' and 10 upward to 'a', 'b' and so on; negative input takes the letter
		/// branch.
		/// </summary>
		private char GetPatternKey(int patNo)
		{
			if(patNo >= 0 && patNo < 10)
				return((char)(patNo+'0'));
			else
                return((char)(patNo+'a'-10));
		}

		/// <summary>
		/// Resets the button to the stopped image and clears playThread so the next click starts
		/// playback; it touches a control, so it belongs on the UI thread.
		/// </summary>
		unsafe private void StopPlayingNotification(object sender,EventArgs e)
		{
			// complete stop
			btnPlay.ImageIndex=4;
			this.playThread = null;
		}

		private void btnPlay_Click(object sender, System.EventArgs e)
		{
			if(this.playThread != null)
			{
				stopPlaying = true;

				// wait for thread to stop
				btnPlay.Enabled=false;
				// Blocks the UI until the worker sees stopPlaying; the button stays disabled
				// meanwhile so it cannot be clicked again.
				this.playThread.Join();
				btnPlay.Enabled=true;

				btnPlay.ImageIndex=4;

				this.playThread = null;
			}			
			else
			{
				// recompiling failed in some way
				if(!RecompileInstruments())
					return;
				// Cleared before starting, or the new thread would see the earlier stop request
				// and end at once.
				stopPlaying = false;

				this.playThread = new System.Threading.Thread(new ThreadStart(PlayThreadProc));
				this.playThread.Start();
				// Image index 3 shows the playing state and 4 the stopped state.
				btnPlay.ImageIndex=3;
			}
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// F5 is caught at form level before the focused control sees it; returning true
			// consumes the key.
			if(keyData == Keys.F5)
			{
				btnPlay_Click(this,null);
				return true;
			}

			return(base.ProcessCmdKey(ref msg,keyData));
		}

		private void sbVolume_ValueChanged(object sender, System.EventArgs e)
		{
			// Scroll position becomes a gain factor, e.g. 75 gives 0.75.
			Module.g_masterVolume = sbVolume.Value*0.01f;
		}

		private void menuItem10_Click(object sender, System.EventArgs e)
		{
			if(DialogResult.Cancel == saveFileDialog1.ShowDialog(null))
				return;

			SaveFile(saveFileDialog1.FileName);
		}
		
		protected override void OnClosed(EventArgs e)
		{
			// Signals the worker and waits for it, so playback does not outlive the form.
			stopPlaying = true;

			if(playThread != null)
				playThread.Join();
		}

		private void panelByte_DoubleClick(object sender, System.EventArgs e)
		{
			Point p = panelByte.PointToClient(Control.MousePosition);

			// Only a double-click in the header row (Y below 16) renames a sequence.
			if(p.Y/CELL_Y == 0)
			{
				// header
				int sequence = p.X/CELL_X+byteScrollHor.Value-1;
				
				if(sequence >= 0 && sequence < Module.g_byteSequencesCount)
				{
					GetValueForm gvf = new GetValueForm();
					gvf.Text = "Enter sequence name";
					gvf.dfValue.Text = this.byteSequenceNames[sequence];
					if(DialogResult.Cancel == gvf.ShowDialog(null))
						return;

					this.byteSequenceNames[sequence] = gvf.dfValue.Text;
					RedrawByteSequences();
				}
			}
		}

		private void menuItem15_Click(object sender, System.EventArgs e)
		{
			// && short-circuits, so RecompileInstruments runs only when instruments, sequences and
			// patterns all exist.
			if(Module.g_instrumentCount > 0 && Module.g_byteSequencesCount > 0 && Module.g_bytePatternsCount > 0 && RecompileInstruments())
			{
				CodeGen codeGen = new CodeGen();

				codeGen.GenerateCode+=new System.EventHandler(GenerateCode);

				codeGen.ShowDialog();
			}
		}

		private void menuItemFreqAn_Click(object sender, System.EventArgs e)
		{
			// Keeps one analyzer window at a time; its Closed handler clears the field so the menu
			// can open it again.
			if(freqAnalyzer == null)
			{
				freqAnalyzer = new FreqAnalyzer();
				freqAnalyzer.Owner=this;
				freqAnalyzer.Show();
				freqAnalyzer.Closed+=new EventHandler(freqAnalyzer_Closed);
			}
		}

		private void freqAnalyzer_Closed(object sender, System.EventArgs e)
		{
			freqAnalyzer = null;
		}

		private void menuItemAnOut_Click(object sender, System.EventArgs e)
		{
			if(outAnalyzer == null)
			{
				outAnalyzer = new OutputAnalyzer();
				outAnalyzer.Owner=this;
				outAnalyzer.Show();
				outAnalyzer.Closed+=new EventHandler(outAnalyzer_Closed);
			}
		}

		private void outAnalyzer_Closed(object sender, System.EventArgs e)
		{
			outAnalyzer = null;
		}

		private void menuItem20_Click(object sender, System.EventArgs e)
		{
			AboutBox ab = new AboutBox();
			ab.ShowDialog(this);
		}

		private void menuItem21_Click(object sender, System.EventArgs e)
		{
			// global variable editing
			for(int i=0;i<groupBoxInstruments.Controls.Count;++i)
				if(groupBoxInstruments.Controls[i].Focused)
				{
					int instFocused = Convert.ToInt32((groupBoxInstruments.Controls[i] as TextBox).Tag);

					// Moves the focused instrument down one slot unless it is already last.
					if(instFocused < Module.g_instrumentCount-1)
						SwapInstruments(instFocused,instFocused+1);
					break;
				}
		}

		private void menuItem22_Click(object sender, System.EventArgs e)
		{
			// global variable editing
			for(int i=0;i<groupBoxInstruments.Controls.Count;++i)
				if(groupBoxInstruments.Controls[i].Focused)
				{
					int instFocused = Convert.ToInt32((groupBoxInstruments.Controls[i] as TextBox).Tag);

					// Moves the focused instrument up one slot unless it is already first.
					if(instFocused > 0)
						SwapInstruments(instFocused,instFocused-1);
					break;
				}
		}
		
		private void panelByte_MouseMove(object sender, MouseEventArgs e)
		{
			if(e.Button == MouseButtons.Left)
			{
				// normal selection
				int x = Math.Max(Math.Min(e.X/CELL_X+byteScrollHor.Value-1,Module.g_byteSequencesCount-1),0);
				// Both x and y are clamped to the grid, 0 to count-1 and 0 to 255, so dragging
				// outside the panel still selects edge cells.
				int y = Math.Max(Math.Min(e.Y/CELL_Y+byteScroll.Value-1,255),0);

				// The first move of a drag anchors the selection at the current cell rather than
				// the mouse-down cell.
				if(selectionDragStart.X < 0)
					selectionDragStart = selectionStart = new Point(x,y);

				selectionEnd = new Point(x,y);

				// update -> redraw cube
				RedrawByteSequences();
			}
			else
				selectionDragStart = new Point(-1,-1);
		}

		private void menuItem25_Click(object sender, System.EventArgs e)
		{
			InsertDeleteSeqRow(true);
		}

		private void menuItem26_Click(object sender, System.EventArgs e)
		{
			InsertDeleteSeqRow(false);
		}

		private void menuItem27_Click(object sender, System.EventArgs e)
		{
			if(DialogResult.Cancel == saveFileDialog2.ShowDialog(null))
				return;

			// Only sets the flag; the chosen file name is kept in saveFileDialog2.
			writeToWAV = true;
		}
		#endregion

		// decoder variables
		unsafe private SByte* op;
		unsafe private SByte* opEnd;
		/// <summary>
		/// An untyped Stack, so items pushed here must be cast when popped.
		/// </summary>
		private Stack opStack;
	}
}
