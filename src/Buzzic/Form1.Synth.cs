using System;
using System.Windows.Forms;

namespace Buzzic
{
	public partial class Form1
	{
		private bool RecompileInstruments() { return false; }
	}
}
