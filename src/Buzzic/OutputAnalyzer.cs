/*
 * Draws the latest mixed output as two waveforms, left above right, in a double-buffered tool
 * window that repaints whenever it is invalidated or resized.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Buzzic
{
	public class OutputAnalyzer : Form
	{
		public OutputAnalyzer()
		{
			this.Text = "Output analyzer";
			this.ClientSize = new System.Drawing.Size(512, 256);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.ShowInTaskbar = false;
			this.BackColor = System.Drawing.Color.Black;
			this.SetStyle(ControlStyles.DoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
		}

		// The latest output's waveform: left in the top half, right in the bottom half.
		protected override void OnPaint(PaintEventArgs e)
		{
			float[] output = Module.LatestOutput();
			int n = output.Length / 2;
			float w = ClientSize.Width, half = ClientSize.Height / 2f;
			for(int ch = 0; ch < 2; ch++)
			{
				PointF[] points = new PointF[n];
				// Each channel is centred in its own half, and a sample of 1 reaches that half's
				// top: with height 256, left centres at 64 and a 1 maps to y 0.
				float mid = half * ch + half / 2;
				for(int i = 0; i < n; i++)
					points[i] = new PointF(i * w / n, mid - output[2 * i + ch] * half / 2);
				e.Graphics.DrawLine(Pens.Gray, 0, mid, w, mid);
				e.Graphics.DrawLines(Pens.Lime, points);
				e.Graphics.DrawString(ch == 0 ? "Left" : "Right", Font, Brushes.White, 4, half * ch + 2);
			}
		}
	}
}
