using System;
using System.Windows.Forms;

namespace Buzzic
{
	public partial class Form1
	{
		// The song step being played, or -1; the grid marks its row.
		private volatile int playingStep = -1;

		private void PlayThreadProc() { }
		private void timer1_Tick(object sender, System.EventArgs e) { }
	}
}
