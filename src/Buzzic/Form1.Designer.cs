using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Buzzic
{
	public partial class Form1
	{
		public Form1()
		{
			InitializeComponent();
			byteSequenceNames = new string[Module.MAX_SEQUENCES];
			byteFocus = new Point(-1,-1);
			opStack = new Stack();
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.menuItem10 = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.menuItem27 = new System.Windows.Forms.MenuItem();
			this.menuItem11 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.menuItem7 = new System.Windows.Forms.MenuItem();
			this.menuItem8 = new System.Windows.Forms.MenuItem();
			this.menuItem12 = new System.Windows.Forms.MenuItem();
			this.menuItem9 = new System.Windows.Forms.MenuItem();
			this.menuItem14 = new System.Windows.Forms.MenuItem();
			this.menuItem22 = new System.Windows.Forms.MenuItem();
			this.menuItem21 = new System.Windows.Forms.MenuItem();
			this.menuItem23 = new System.Windows.Forms.MenuItem();
			this.menuItem25 = new System.Windows.Forms.MenuItem();
			this.menuItem26 = new System.Windows.Forms.MenuItem();
			this.menuItem13 = new System.Windows.Forms.MenuItem();
			this.menuItem15 = new System.Windows.Forms.MenuItem();
			this.menuItem16 = new System.Windows.Forms.MenuItem();
			this.menuItemFreqAn = new System.Windows.Forms.MenuItem();
			this.menuItemAnOut = new System.Windows.Forms.MenuItem();
			this.menuItem19 = new System.Windows.Forms.MenuItem();
			this.menuItem20 = new System.Windows.Forms.MenuItem();
			this.panelToolBar = new System.Windows.Forms.Panel();
			this.btnPlay = new System.Windows.Forms.Button();
			this.cbLooping = new System.Windows.Forms.CheckBox();
			this.lblBPM = new System.Windows.Forms.Label();
			this.dfBPM = new System.Windows.Forms.NumericUpDown();
			this.lblRowLen = new System.Windows.Forms.Label();
			this.lblVolume = new System.Windows.Forms.Label();
			this.sbVolume = new System.Windows.Forms.HScrollBar();
			this.lblSoundInfo = new System.Windows.Forms.Label();
			this.lblWAVWrite = new System.Windows.Forms.Label();
			this.panelInstruments = new System.Windows.Forms.Panel();
			this.groupBoxInstruments = new System.Windows.Forms.GroupBox();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.panelSequences = new System.Windows.Forms.Panel();
			this.groupBoxSequences = new System.Windows.Forms.GroupBox();
			this.lblBytePatterns = new System.Windows.Forms.Label();
			this.btnBytePatterns = new System.Windows.Forms.Button();
			this.btnAddByteSequence = new System.Windows.Forms.Button();
			this.btnRemoveByteSequence = new System.Windows.Forms.Button();
			this.panelByteStreams = new System.Windows.Forms.Panel();
			this.panelByte = new MyPanel();
			this.byteScroll = new System.Windows.Forms.VScrollBar();
			this.byteScrollHor = new System.Windows.Forms.HScrollBar();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			this.saveFileDialog2 = new System.Windows.Forms.SaveFileDialog();
			((System.ComponentModel.ISupportInitialize)(this.dfBPM)).BeginInit();
			this.panelToolBar.SuspendLayout();
			this.panelInstruments.SuspendLayout();
			this.panelSequences.SuspendLayout();
			this.groupBoxSequences.SuspendLayout();
			this.panelByteStreams.SuspendLayout();
			this.SuspendLayout();
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.menuItem1, this.menuItem6, this.menuItem23, this.menuItem13, this.menuItem19});
			this.menuItem1.Text = "File";
			this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.menuItem3, this.menuItem4, this.menuItem10, this.menuItem5, this.menuItem27, this.menuItem11, this.menuItem2});
			this.menuItem3.Text = "Open...";
			this.menuItem3.Click += new System.EventHandler(this.menuItem3_Click);
			this.menuItem4.Text = "Save";
			this.menuItem4.Click += new System.EventHandler(this.menuItem4_Click);
			this.menuItem10.Text = "Save As...";
			this.menuItem10.Click += new System.EventHandler(this.menuItem10_Click);
			this.menuItem5.Text = "-";
			this.menuItem27.Text = "Write WAV...";
			this.menuItem27.Click += new System.EventHandler(this.menuItem27_Click);
			this.menuItem11.Text = "-";
			this.menuItem2.Text = "Exit";
			this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
			this.menuItem6.Text = "Instruments";
			this.menuItem6.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.menuItem7, this.menuItem8, this.menuItem12, this.menuItem9, this.menuItem14, this.menuItem22, this.menuItem21});
			this.menuItem7.Text = "Add";
			this.menuItem7.Click += new System.EventHandler(this.menuItem7_Click);
			this.menuItem8.Text = "Remove";
			this.menuItem8.Click += new System.EventHandler(this.menuItem8_Click);
			this.menuItem12.Text = "-";
			this.menuItem9.Text = "Edit...";
			this.menuItem9.Click += new System.EventHandler(this.menuItem9_Click);
			this.menuItem14.Text = "-";
			this.menuItem22.Text = "Move up";
			this.menuItem22.Click += new System.EventHandler(this.menuItem22_Click);
			this.menuItem21.Text = "Move down";
			this.menuItem21.Click += new System.EventHandler(this.menuItem21_Click);
			this.menuItem23.Text = "Sequences";
			this.menuItem23.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.menuItem25, this.menuItem26});
			this.menuItem25.Text = "Insert row";
			this.menuItem25.Shortcut = System.Windows.Forms.Shortcut.CtrlIns;
			this.menuItem25.Click += new System.EventHandler(this.menuItem25_Click);
			this.menuItem26.Text = "Delete row";
			this.menuItem26.Shortcut = System.Windows.Forms.Shortcut.CtrlDel;
			this.menuItem26.Click += new System.EventHandler(this.menuItem26_Click);
			this.menuItem13.Text = "Tools";
			this.menuItem13.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.menuItem15, this.menuItem16, this.menuItemFreqAn, this.menuItemAnOut});
			this.menuItem15.Text = "Generate code...";
			this.menuItem15.Click += new System.EventHandler(this.menuItem15_Click);
			this.menuItem16.Text = "-";
			this.menuItemFreqAn.Text = "Frequency analyzer";
			this.menuItemFreqAn.Click += new System.EventHandler(this.menuItemFreqAn_Click);
			this.menuItemAnOut.Text = "Output analyzer";
			this.menuItemAnOut.Click += new System.EventHandler(this.menuItemAnOut_Click);
			this.menuItem19.Text = "Help";
			this.menuItem19.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.menuItem20});
			this.menuItem20.Text = "About...";
			this.menuItem20.Click += new System.EventHandler(this.menuItem20_Click);
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			for(int i = 0; i < 5; i++)
				this.imageList1.Images.Add(new System.Drawing.Bitmap(16, 16));
			this.panelToolBar.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.btnPlay, this.cbLooping, this.lblBPM, this.dfBPM, this.lblRowLen, this.lblVolume, this.sbVolume, this.lblSoundInfo, this.lblWAVWrite});
			this.panelToolBar.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelToolBar.Size = new System.Drawing.Size(792, 40);
			this.btnPlay.ImageList = this.imageList1;
			this.btnPlay.ImageIndex = 4;
			this.btnPlay.Location = new System.Drawing.Point(4, 4);
			this.btnPlay.Size = new System.Drawing.Size(48, 32);
			this.btnPlay.Text = "Play";
			this.toolTip1.SetToolTip(this.btnPlay, "Play / stop (F5)");
			this.btnPlay.Click += new System.EventHandler(this.btnPlay_Click);
			this.cbLooping.Location = new System.Drawing.Point(60, 10);
			this.cbLooping.Size = new System.Drawing.Size(56, 20);
			this.cbLooping.Text = "Loop";
			this.lblBPM.Location = new System.Drawing.Point(120, 12);
			this.lblBPM.Size = new System.Drawing.Size(32, 16);
			this.lblBPM.Text = "BPM:";
			this.dfBPM.Location = new System.Drawing.Point(152, 9);
			this.dfBPM.Size = new System.Drawing.Size(56, 20);
			this.dfBPM.Minimum = 30;
			this.dfBPM.Maximum = 300;
			this.dfBPM.Value = 120;
			this.dfBPM.ValueChanged += new System.EventHandler(this.dfBPM_ValueChanged);
			this.lblRowLen.Location = new System.Drawing.Point(212, 12);
			this.lblRowLen.Size = new System.Drawing.Size(120, 16);
			this.lblVolume.Location = new System.Drawing.Point(336, 12);
			this.lblVolume.Size = new System.Drawing.Size(48, 16);
			this.lblVolume.Text = "Volume:";
			this.sbVolume.Location = new System.Drawing.Point(384, 11);
			this.sbVolume.Size = new System.Drawing.Size(120, 17);
			this.sbVolume.Maximum = 209;
			this.sbVolume.LargeChange = 10;
			this.sbVolume.Value = 100;
			this.toolTip1.SetToolTip(this.sbVolume, "Master volume, percent");
			this.sbVolume.ValueChanged += new System.EventHandler(this.sbVolume_ValueChanged);
			this.lblSoundInfo.Location = new System.Drawing.Point(512, 4);
			this.lblSoundInfo.Size = new System.Drawing.Size(160, 32);
			this.lblWAVWrite.Location = new System.Drawing.Point(680, 12);
			this.lblWAVWrite.Size = new System.Drawing.Size(110, 16);
			this.panelInstruments.Controls.Add(this.groupBoxInstruments);
			this.panelInstruments.Dock = System.Windows.Forms.DockStyle.Left;
			this.panelInstruments.Size = new System.Drawing.Size(160, 500);
			this.groupBoxInstruments.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBoxInstruments.Text = "Instruments";
			this.splitter1.Dock = System.Windows.Forms.DockStyle.Left;
			this.splitter1.Size = new System.Drawing.Size(4, 500);
			this.panelSequences.Controls.Add(this.groupBoxSequences);
			this.panelSequences.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelSequences.Size = new System.Drawing.Size(628, 500);
			this.groupBoxSequences.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.lblBytePatterns, this.btnBytePatterns, this.btnAddByteSequence, this.btnRemoveByteSequence, this.panelByteStreams});
			this.groupBoxSequences.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBoxSequences.Size = new System.Drawing.Size(628, 500);
			this.groupBoxSequences.Text = "Byte sequences";
			this.lblBytePatterns.Location = new System.Drawing.Point(8, 22);
			this.lblBytePatterns.Size = new System.Drawing.Size(56, 16);
			this.lblBytePatterns.Text = "Patterns:";
			this.btnBytePatterns.Location = new System.Drawing.Point(64, 16);
			this.btnBytePatterns.Size = new System.Drawing.Size(64, 24);
			this.btnBytePatterns.Text = "Edit...";
			this.toolTip1.SetToolTip(this.btnBytePatterns, "Edit byte patterns");
			this.btnBytePatterns.Click += new System.EventHandler(this.btnBytePatterns_Click);
			this.btnAddByteSequence.Location = new System.Drawing.Point(136, 16);
			this.btnAddByteSequence.Size = new System.Drawing.Size(96, 24);
			this.btnAddByteSequence.Text = "Add sequence";
			this.btnAddByteSequence.Click += new System.EventHandler(this.btnAddByteSequence_Click);
			this.btnRemoveByteSequence.Location = new System.Drawing.Point(240, 16);
			this.btnRemoveByteSequence.Size = new System.Drawing.Size(112, 24);
			this.btnRemoveByteSequence.Text = "Remove sequence";
			this.btnRemoveByteSequence.Click += new System.EventHandler(this.btnRemoveByteSequence_Click);
			this.panelByteStreams.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.panelByteStreams.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.panelByte, this.byteScroll, this.byteScrollHor});
			this.panelByteStreams.Location = new System.Drawing.Point(8, 48);
			this.panelByteStreams.Size = new System.Drawing.Size(612, 444);
			this.panelByte.BackColor = System.Drawing.Color.White;
			this.panelByte.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelByte.TabStop = true;
			this.panelByte.Paint += new System.Windows.Forms.PaintEventHandler(this.panelByte_Paint);
			this.panelByte.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panelByte_MouseDown);
			this.panelByte.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panelByte_MouseMove);
			this.panelByte.DoubleClick += new System.EventHandler(this.panelByte_DoubleClick);
			this.panelByte.Resize += new System.EventHandler(this.panelByte_Resize);
			this.panelByte.KeyDown += new System.Windows.Forms.KeyEventHandler(this.panelByte_KeyDownEventHandler);
			this.panelByte.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.panelByte_KeyPress);
			this.byteScroll.Dock = System.Windows.Forms.DockStyle.Right;
			this.byteScroll.Maximum = 255;
			this.byteScroll.LargeChange = 1;
			this.byteScroll.Scroll += new System.Windows.Forms.ScrollEventHandler(this.byteScroll_Scroll);
			this.byteScrollHor.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.byteScrollHor.Maximum = Module.MAX_SEQUENCES - 1;
			this.byteScrollHor.LargeChange = 1;
			this.byteScrollHor.Scroll += new System.Windows.Forms.ScrollEventHandler(this.byteScroll_Scroll);
			this.timer1.Interval = 100;
			this.timer1.Enabled = true;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			this.openFileDialog1.Filter = "Buzzic songs (*.bzc)|*.bzc";
			this.saveFileDialog1.Filter = "Buzzic songs (*.bzc)|*.bzc";
			this.saveFileDialog2.Filter = "WAV files (*.wav)|*.wav";
			this.saveFileDialog2.Title = "Write WAV";
			this.ClientSize = new System.Drawing.Size(792, 540);
			this.Controls.Add(this.panelSequences);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.panelInstruments);
			this.Controls.Add(this.panelToolBar);
			this.Menu = this.mainMenu1;
			this.Name = "Form1";
			this.Text = "Buzzic";
			this.Load += new System.EventHandler(this.Form1_Load);
			((System.ComponentModel.ISupportInitialize)(this.dfBPM)).EndInit();
			this.panelToolBar.ResumeLayout(false);
			this.panelInstruments.ResumeLayout(false);
			this.panelSequences.ResumeLayout(false);
			this.groupBoxSequences.ResumeLayout(false);
			this.panelByteStreams.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
