using System;
using System.Windows.Forms;

namespace Buzzic
{
	public partial class Form1
	{
		private void PlayThreadProc() { }
		private void timer1_Tick(object sender, System.EventArgs e) { }
	}
}
