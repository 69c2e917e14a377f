using System;
using System.Windows.Forms;

namespace Buzzic
{
	public partial class Form1
	{
		/// <summary>
		/// Compiles every instrument; at the first error it says which and why, and returns false.
		/// </summary>
		unsafe private bool RecompileInstruments()
		{
			for(int i = 0; i < Module.g_instrumentCount; i++)
			{
				Instrument* ins = Module.g_instruments + i;
				string error = Module.CompileInstrument(ins);
				if(error != null)
				{
					MessageBox.Show("Instrument \"" + Module.GetInstrumentName(ins) + "\": " + error, "Compile error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return false;
				}
			}
			return true;
		}
	}
}
