using System;
using System.Windows.Forms;

namespace Buzzic
{
	public partial class Form1
	{
		/// <summary>
		/// Compiles every instrument; stops at the first error.
		/// </summary>
		unsafe private bool RecompileInstruments()
		{
			for(int i = 0; i < Module.g_instrumentCount; i++)
				if(!CompileInstrument(Module.g_instruments + i))
					return false;
			return true;
		}

		/// <summary>
		/// Compiles one instrument; on an error it says which instrument and why, and returns false.
		/// </summary>
		unsafe internal static bool CompileInstrument(Instrument* ins)
		{
			string error = Module.CompileInstrument(ins);
			if(error != null)
				MessageBox.Show("Instrument \"" + Module.GetInstrumentName(ins) + "\": " + error, "Compile error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			return error == null;
		}
	}
}
