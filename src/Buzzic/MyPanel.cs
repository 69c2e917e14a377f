/*
 * Panel that paints itself through a double buffer to cut redraw flicker.
 */
using System.Windows.Forms;
 
namespace Buzzic
{
public class MyPanel : Panel
{
	public MyPanel()
	{
		this.SetStyle(ControlStyles.DoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
	}
}
}
