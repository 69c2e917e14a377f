/*
 * Opens the main window and checks its default menu titles, the Loop check box text, a BPM of 120
 * and the volume slider at 100.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using static Buzzic.Tests.TestUtil;

namespace Buzzic.Tests
{
	[Collection("song")]
	public class MainWindowTests
	{
		[Fact]
		public void MainWindowShowsMenuAndToolbar()
		{
			using (var form = new Form1())
			{
				form.Show();
				Assert.Equal(new[] { "File", "Instruments", "Sequences", "Tools", "Help" },
					form.Menu.MenuItems.Cast<MenuItem>().Select(m => m.Text).ToArray());
				Assert.Equal("Loop", Field<CheckBox>(form, "cbLooping").Text);
				// 120 matches g_stepLength's starting value, SAMPLE_RATE * 60 / (120 * 4).
				Assert.Equal(120, Field<NumericUpDown>(form, "dfBPM").Value);
				Assert.Equal(100, Field<HScrollBar>(form, "sbVolume").Value);
				form.Close();
			}
		}
	}
}
