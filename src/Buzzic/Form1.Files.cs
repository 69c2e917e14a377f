using System;
using System.IO;
using System.Windows.Forms;

namespace Buzzic
{
	public partial class Form1
	{
		private void SaveFile(string fileName) { }
		private void menuItem3_Click(object sender, System.EventArgs e) { }
		private void menuItem4_Click(object sender, System.EventArgs e) { }
	}
}
