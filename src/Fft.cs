using System;

internal partial class Module {
	public const int OUTPUT_FRAMES = 4096;
	// The latest output played (stereo, interleaved, after the master volume), for the analyzers.
	static readonly float[] g_output = new float[OUTPUT_FRAMES * 2];

	/// <summary>
	/// Appends the first count floats of buf to the latest output, dropping its oldest.
	/// </summary>
	public static void KeepOutput(float[] buf, int count) {
		lock (g_output) {
			int n = Math.Min(count, g_output.Length);
			Array.Copy(g_output, n, g_output, 0, g_output.Length - n);
			Array.Copy(buf, count - n, g_output, g_output.Length - n, n);
		}
	}

	public static float[] LatestOutput() {
		lock (g_output) {
			return (float[])g_output.Clone();
		}
	}

	/// <summary>
	/// Fast Fourier transform of NumSamples (a power of two) complex values, from realIn and imagIn
	/// (null for zeros) into realOut and imagOut, which may be the input arrays.
	/// </summary>
	public static void FFT(uint NumSamples, float[] realIn, float[] imagIn, float[] realOut, float[] imagOut) {
		if (IsPowerOfTwo(NumSamples) == 0) {
			throw new ArgumentException("FFT needs a power of two of samples");
		}
		uint bits = 0;
		while (1u << (int)bits < NumSamples) {
			bits++;
		}
		// Each pair is read before either is written, so in place works too.
		for (uint i = 0; i < NumSamples; i++) {
			uint j = ReverseBits(i, bits);
			if (j >= i) {
				float ri = realIn[i], ii = imagIn == null ? 0 : imagIn[i];
				realOut[i] = realIn[j];
				imagOut[i] = imagIn == null ? 0 : imagIn[j];
				realOut[j] = ri;
				imagOut[j] = ii;
			}
		}
		for (uint size = 2; size <= NumSamples; size <<= 1) {
			double angle = -2 * Math.PI / size;
			for (uint k = 0; k < size / 2; k++) {
				float wr = (float)Math.Cos(angle * k), wi = (float)Math.Sin(angle * k);
				for (uint a = k; a < NumSamples; a += size) {
					uint b = a + size / 2;
					float tr = wr * realOut[b] - wi * imagOut[b];
					float ti = wr * imagOut[b] + wi * realOut[b];
					realOut[b] = realOut[a] - tr;
					imagOut[b] = imagOut[a] - ti;
					realOut[a] += tr;
					imagOut[a] += ti;
				}
			}
		}
	}
}
