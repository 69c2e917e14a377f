using System;
using System.Drawing;
using System.Windows.Forms;

namespace Buzzic
{
	public partial class Form1
	{
		private void menuItem7_Click(object sender, System.EventArgs e) { }
		private void menuItem8_Click(object sender, System.EventArgs e) { }
		private void SwapInstruments(int a, int b) { }
		private void RebuildInstrumentBoxes() { }
		private void panelByte_Paint(object sender, PaintEventArgs e) { }
		private void btnAddByteSequence_Click(object sender, System.EventArgs e) { }
		private void btnRemoveByteSequence_Click(object sender, System.EventArgs e) { }
		private void panelByte_KeyPress(object sender, KeyPressEventArgs e) { }
		private void InsertDeleteSeqRow(bool insert) { }
		private void dfBPM_ValueChanged(object sender, System.EventArgs e) { }
	}
}
