using System;
using System.Drawing;
using System.Windows.Forms;

namespace Buzzic
{
	public partial class BytePatternsEditor
	{
		private void InitializeComponent() { }
		private void FillPatternTextBoxes() { }
		private void tb_TextChanged(object sender, System.EventArgs e) { }
		private void tb_MouseDown(object sender, MouseEventArgs e) { }
	}
}
