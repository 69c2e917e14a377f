using System.Windows.Forms;

namespace Buzzic
{
	public class OutputAnalyzer : Form
	{
	}
}
