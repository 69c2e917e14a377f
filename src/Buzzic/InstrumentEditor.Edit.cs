using System;
using System.Drawing;
using System.Windows.Forms;

namespace Buzzic
{
	public partial class InstrumentEditor
	{
		public InstrumentEditor(int insNo, string[] byteSequenceNames) { InitializeComponent(); }
		private void pic_DragDrop(object sender, DragEventArgs e) { }
		private void pic_Paint(object sender, PaintEventArgs e) { }
		private void pic_MouseDown(object sender, MouseEventArgs e) { }
		private void pic_MouseMove(object sender, MouseEventArgs e) { }
		private void pic_MouseUp(object sender, MouseEventArgs e) { }
		private void menuItemDelete_Click(object sender, EventArgs e) { }
		private void btnPlay_Click(object sender, EventArgs e) { }
	}
}
