using System.Windows.Forms;

namespace Buzzic
{
	public class FreqAnalyzer : Form
	{
	}
}
