using System;
using System.Runtime.InteropServices;

/// <summary>
/// The song: patterns, byte sequences, instruments and the playing settings.
/// </summary>
internal partial class Module {
	public const int SAMPLE_RATE = 44100;
	public const int MAX_INSTRUMENTS = 32;
	public const int MAX_OPERATIONS = 32;
	public const int MAX_PATTERNS = 64;
	public const int MAX_SEQUENCES = 64;
	public const int MAX_PROGRAM = 1024;
	public const int MAX_STACK = 64;
	public const float TWO_PI = (float)(2 * Math.PI);
	public const int NOTES_PER_OCTAVE = 12;

	public static float g_masterVolume = 1f;
	// Samples a step lasts, set from the BPM by Form1.dfBPM_ValueChanged.
	public static int g_stepLength = SAMPLE_RATE * 60 / (120 * 4);

	public static sbyte[][] g_bytePatterns = NewArrays(MAX_PATTERNS, 16);
	public static int g_bytePatternsCount;
	public static sbyte[][] g_byteSequences = NewArrays(MAX_SEQUENCES, 256);
	public static int g_byteSequencesCount;
	public static unsafe Instrument* g_instruments = NewInstruments();
	public static int g_instrumentCount;

	static sbyte[][] NewArrays(int count, int length) {
		sbyte[][] arrays = new sbyte[count][];
		for (int i = 0; i < count; i++) {
			arrays[i] = new sbyte[length];
		}
		return arrays;
	}

	// Unmanaged and never freed, so an Instrument* kept by an editor does not move.
	static unsafe Instrument* NewInstruments() {
		int size = MAX_INSTRUMENTS * sizeof(Instrument);
		byte* p = (byte*)Marshal.AllocHGlobal(size);
		for (int i = 0; i < size; i++) {
			p[i] = 0;
		}
		return (Instrument*)p;
	}

	public static unsafe Operation* GetOperation(Instrument* ins, int index) {
		return (Operation*)ins->ops + index;
	}

	public static unsafe string GetInstrumentName(Instrument* ins) {
		return new string(ins->name);
	}

	/// <summary>
	/// Stores the name zero-terminated, cut to 127 characters.
	/// </summary>
	public static unsafe void SetInstrumentName(Instrument* ins, string name) {
		int n = Math.Min(name.Length, 127);
		for (int i = 0; i < n; i++) {
			ins->name[i] = (sbyte)name[i];
		}
		ins->name[n] = 0;
	}

	/// <summary>
	/// A stream value at song step p: v >= 0 is itself; v < 0 reads byte sequence -1 - v at row
	/// p / 16 and from its pattern the row p % 16. Empty cells, missing sequences and p < 0 give 0.
	/// </summary>
	public static sbyte StreamValue(sbyte v, int p) {
		if (v >= 0) {
			return v;
		}
		int seq = -1 - v;
		if (p < 0 || seq >= g_byteSequencesCount || p / 16 > 255) {
			return 0;
		}
		int cell = g_byteSequences[seq][p / 16];
		if (cell <= 0 || cell > g_bytePatternsCount) {
			return 0;
		}
		return g_bytePatterns[cell - 1][p % 16];
	}
}
