using System;
using System.Text;

namespace Buzzic
{
	public partial class Form1
	{
		private void GenerateCode(object sender, EventArgs e) { }
	}
}
