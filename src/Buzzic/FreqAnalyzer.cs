using System;
using System.Drawing;
using System.Windows.Forms;

namespace Buzzic
{
	public class FreqAnalyzer : Form
	{
		private static readonly int[] axisHz = {50, 100, 200, 500, 1000, 2000, 5000, 10000, 20000};

		public FreqAnalyzer()
		{
			this.Text = "Frequency analyzer";
			this.ClientSize = new System.Drawing.Size(512, 256);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.ShowInTaskbar = false;
			this.BackColor = System.Drawing.Color.Black;
			this.SetStyle(ControlStyles.DoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
		}

		/// <summary>
		/// The magnitude of bins 0 to N/2 of the latest output, both channels mixed and Hann
		/// windowed, so that a full-scale sine peaks near 0.5.
		/// </summary>
		internal static float[] Spectrum()
		{
			float[] output = Module.LatestOutput();
			int n = output.Length / 2;
			float[] re = new float[n], im = new float[n];
			for(int i = 0; i < n; i++)
				re[i] = (output[2 * i] + output[2 * i + 1]) * 0.5f * (1 - (float)Math.Cos(2 * Math.PI * i / n)) / n;
			Module.FFT((uint)n, re, null, re, im);
			float[] mag = new float[n / 2 + 1];
			for(int i = 0; i < mag.Length; i++)
				mag[i] = (float)Math.Sqrt(re[i] * re[i] + im[i] * im[i]);
			return mag;
		}

		// Frequencies on a log axis from 20 Hz to 22050 Hz.
		private float X(double hz)
		{
			return (float)(Math.Log(hz / 20) / Math.Log(22050.0 / 20) * ClientSize.Width);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			float[] mag = Spectrum();
			uint n = (uint)(mag.Length - 1) * 2;
			int h = ClientSize.Height - 14, peak = 1;
			for(int i = 1; i < mag.Length; i++)
			{
				if(mag[i] > mag[peak])
					peak = i;
				// 0 dB at the top, -90 dB at the bottom.
				float y = Math.Min(h, (float)(-20 * Math.Log10(mag[i] + 1e-9) / 90 * h));
				float x = X(Module.Index_to_frequency(n, (uint)i) * 44100);
				g.DrawLine(Pens.Lime, x, h, x, y);
			}
			foreach(int hz in axisHz)
			{
				g.DrawLine(Pens.Gray, X(hz), h, X(hz), h + 3);
				g.DrawString(hz < 1000 ? hz.ToString() : hz / 1000 + "k", Font, Brushes.White, X(hz) - 8, h + 1);
			}
			// Not for silence (under -80 dB).
			if(mag[peak] > 1e-4)
				g.DrawString("Peak " + Math.Round(Module.Index_to_frequency(n, (uint)peak) * 44100) + " Hz", Font, Brushes.White, 4, 4);
		}
	}
}
