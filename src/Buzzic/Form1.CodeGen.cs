/*
 * Turns the song and its instruments into one C source file for a standalone player and shows it
 * with size figures. GenerateCode writes the constants and the pattern, sequence and instrument
 * tables, then appends the C helper text. Next it adds one of two forms of Value: the cInterpreter
 * stack machine over the prog table, or a switch of expressions built by ExpandProgram. The
 * renderer and a PlaySong entry point come last. The interpreter and the expanded form both read
 * the same program bytes, so they should produce the same sound.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;

namespace Buzzic
{
	public partial class Form1
	{
		// The C expression of each opcode: {0}... are its inputs, then its operand bytes; {9} is its
		// place in the program, where the filters keep their state.
		private static readonly string[] opFormats = {
			"(SV({0}) * 0.01f)", "{0}", "Nf(N + {0})", "X", "(float)sin({0} * T)", "Saw({0} * T)", "Noise(I)",
			"(float)pow(2, -({0}) * T)", "Cmp({0}, {1}, {2})", "({0} * {1})", "({0} + {1})", "Adsr({0}, {1}, {2}, {3}, {4})",
			"Flt({0}, {1}, {2}, {9}, 0)", "Flt({0}, {1}, {2}, {9}, 1)", "", "Pan({0}, {1})", "Echo({0}, {1}, {2}, {3})",
			"B[I * 2 + C]", "(float)sin({0} * TG)", "Saw({0} * TG)" };
		/// <summary>
		/// Number of operand bytes that follow each opcode, matching the bytes the interpreter's
		/// cases read after the opcode: one for 0 and 2, four for 1 and 11, two for 8, three for
		/// 16.
		/// </summary>
		private static readonly int[] opOperands = { 1, 4, 1, 0, 0, 0, 0, 0, 2, 0, 0, 4, 0, 0, 0, 0, 3, 0, 0, 0 };

		/// <summary>
		/// SV treats a negative value as a sequence reference: -1 - v picks the sequence, e.g. -3
		/// reads sequence 2. The cell at row P / 16 holds pattern number + 1, and the pattern's
		/// value at P % 16 is returned.
		/// </summary>
		private const string cHelpers = @"
static int P, I, C, N, BN;
static float T, TG, X, L, *B, S[PL * 4];

static int SV(int v)
{
	int c;
	if (v >= 0) return v;
	v = -1 - v;
	c = v < NS ? seq[v][P / 16] : 0;
	return c > 0 && c <= NP ? pat[c - 1][P % 16] : 0;
}

static float Nf(signed char n) { return (float)pow(2.0, (n - 45) * 0.0833333358f) * 6.28318548f * 440; }
static float Saw(float v) { v /= 6.28318548f; return 2 * (v - (int)v) - 1; }
static float Pan(float v, float p) { return v * sqrtf(C ? p : 1 - p); }

/* unsigned, so that the overflow wraps as in the original */
static float Noise(unsigned x)
{
	x ^= x << 13;
	return 1 - (float)(((x * x * 15731 + 789221) * x - 771171059) & 0x7fffffff) * 9.313226e-10f;
}

/* resonant low pass (hp: the signal less it); its state is kept per program place and channel */
static float Flt(float x, float f, float q, int at, int hp)
{
	float *c = S + at * 4 + C * 2, b0 = c[0], b1 = c[1];
	c[0] = ((1 / (1 - f) + 1) * q * (b0 - b1) + (x - b0)) * f + b0;
	c[1] = (c[0] - b1) * f + b1;
	return hp ? x - c[1] : c[1];
}

static float Adsr(float v, float a, float d, float s, float r)
{
	a /= 100; d /= 100; s /= 100; r /= 100;
	return v * (X < a ? X / a : X < a + d ? 1 - (1 - s) * (X - a) / d : X < 1 - r ? s : s * (1 - X) / r);
}

static float Cmp(float v, float t, float l)
{
	float o, m;
	t /= 100; l /= 100; o = fabsf(v) - t;
	if (o <= 0) return v;
	m = t + (l - t) * o / (o + (l - t));
	return v < 0 ? -m : m;
}

static float Echo(float v, int d, int f, int r)
{
	int k, j;
	for (k = 1; k <= r; k++) {
		j = I + k * d * STEP;
		if (j >= 0 && j < BN) B[j * 2 + C] += v * (float)pow(f / 100.0f, k) * L;
	}
	return v;
}
";

		/// <summary>
		/// A stack machine over prog[k]; at is the offset of the current opcode, the same number
		/// ExpandProgram passes as {9}, so Flt state lands in the same slots of S in both forms.
		/// </summary>
		private const string cInterpreter = @"
static float Value(int k)
{
	const signed char *g = prog[k];
	float s[65];
	int sp = 0, pc = 0, at;
	while (pc < plen[k]) {
		at = pc;
		switch (g[pc++]) {
		case 0: s[sp++] = SV(g[pc++]) * 0.01f; break;
		case 1: memcpy(s + sp++, g + pc, 4); pc += 4; break;
		case 2: s[sp++] = Nf(N + g[pc++]); break;
		case 3: s[sp++] = X; break;
		case 17: s[sp++] = B[I * 2 + C]; break;
		case 4: s[sp - 1] = (float)sin(s[sp - 1] * T); break;
		case 18: s[sp - 1] = (float)sin(s[sp - 1] * TG); break;
		case 5: s[sp - 1] = Saw(s[sp - 1] * T); break;
		case 19: s[sp - 1] = Saw(s[sp - 1] * TG); break;
		case 6: s[sp++] = Noise(I); break;
		case 7: s[sp - 1] = (float)pow(2, -s[sp - 1] * T); break;
		case 9: sp--; s[sp - 1] *= s[sp]; break;
		case 10: sp--; s[sp - 1] += s[sp]; break;
		case 12: case 13: sp -= 2; s[sp - 1] = Flt(s[sp - 1], s[sp], s[sp + 1], at, g[at] == 13); break;
		case 11: s[sp - 1] = Adsr(s[sp - 1], g[pc], g[pc + 1], g[pc + 2], g[pc + 3]); pc += 4; break;
		case 15: sp--; s[sp - 1] = Pan(s[sp - 1], s[sp]); break;
		case 16: s[sp - 1] = Echo(s[sp - 1], g[pc], g[pc + 1], g[pc + 2]); pc += 3; break;
		case 8: s[sp - 1] = Cmp(s[sp - 1], g[pc], g[pc + 1]); pc += 2; break;
		}
	}
	return s[sp - 1];
}
";

		/// <summary>
		/// Each step's notes are added into mix, whose first STEP frames are clipped and written
		/// out. The buffer then shifts by one step, so longer notes and echoes carry into later
		/// steps.
		/// </summary>
		private const string cRenderer = @"
/* the note that instrument k starts at step p, added into b (bn frames) */
static void Note(int k, int p, float *b, int bn)
{
	int fr;
	float v;
	P = p;
	N = SV(ins[k][0]);
	if (!N || !plen[k]) return;
	fr = SV(ins[k][1]) * STEP;
	if (fr > bn) fr = bn;
	L = SV(ins[k][2]) / 100.0f;
	B = b;
	BN = bn;
	memset(S, 0, sizeof S);
	for (I = 0; I < fr; I++) {
		T = I / 44100.0f;
		TG = ((float)p * STEP + I) / 44100;
		X = I / (float)fr;
		for (C = 0; C < 2; C++) {
			v = Value(k) * L;
			b[I * 2 + C] += v;
		}
	}
}

static float mix[MIX * 2];

/* the play range once, 16-bit stereo at 44100 Hz: SONG_FRAMES frames */
void RenderSong(short *out)
{
	int p, k, i;
	float v;
	memset(mix, 0, sizeof mix);
	for (p = FIRST; p <= LAST; p++) {
		for (k = 0; k < NI; k++) Note(k, p, mix, MIX);
		for (i = 0; i < STEP * 2; i++) {
			v = mix[i] * VOL;
			*out++ = (short)((v > 1 ? 1 : v < -1 ? -1 : v) * 32767);
		}
		memmove(mix, mix + STEP * 2, (MIX - STEP) * 2 * sizeof(float));
		memset(mix + (MIX - STEP) * 2, 0, STEP * 2 * sizeof(float));
	}
}

#ifdef _WIN32
#include <windows.h>
#pragma comment(lib, ""winmm.lib"")

static short song[SONG_FRAMES * 2];
static WAVEHDR hdr;

static DWORD WINAPI Play(LPVOID arg)
{
	WAVEFORMATEX f = { WAVE_FORMAT_PCM, 2, 44100, 44100 * 4, 4, 16, 0 };
	HWAVEOUT wo;
	RenderSong(song);
	waveOutOpen(&wo, WAVE_MAPPER, &f, 0, 0, CALLBACK_NULL);
	hdr.lpData = (LPSTR)song;
	hdr.dwBufferLength = sizeof song;
	waveOutPrepareHeader(wo, &hdr, sizeof hdr);
	waveOutWrite(wo, &hdr, sizeof hdr);
	return 0;
}
";

		private static string CFloat(float v)
		{
			// "R" gives a string that parses back to the same float.
			string s = v.ToString("R", CultureInfo.InvariantCulture);
			// Makes a valid C float literal: 3 becomes "3.0f", 0.5 becomes "0.5f", 1E-05 becomes
			// "1E-05f".
			return s + (s.IndexOfAny(new char[] { '.', 'E' }) < 0 ? ".0f" : "f");
		}

		/// <summary>
		/// Builds a C initializer list "{a, b, ...}" from the len values that at returns.
		/// </summary>
		private static string CList(int len, Func<int, object> at)
		{
			string[] s = new string[len];
			for(int i = 0; i < len; i++)
				s[i] = at(i).ToString();
			return "{" + String.Join(", ", s) + "}";
		}

		/// <summary>
		/// Decodes the instrument's program into one C expression: each opcode pops the expressions
		/// of its inputs from opStack and pushes its own.
		/// </summary>
		unsafe private string ExpandProgram(Instrument* ins)
		{
			// op and opEnd walk the program bytes; the stack is fresh for each instrument.
			op = ins->program;
			opEnd = op + ins->programLen;
			opStack = new Stack();
			while(op < opEnd)
			{
				int code = *op, inputs = Module.OpKindOf(code).Inputs;
				object[] args = new object[10];
				// Popped in reverse, so args[0] is the input pushed first: "a" then "b" under
				// opcode 10 gives "(a + b)".
				for(int i = inputs - 1; i >= 0; i--)
					args[i] = opStack.Pop();
				// The offset of the opcode byte, used by the filter formats as their state slot;
				// op then moves past the opcode.
				args[9] = op++ - ins->program;
				for(int i = 0; i < opOperands[code]; i++)
					args[inputs + i] = *op++;
				// After the four operand bytes, op - 4 points at them, so they are read as one
				// float and written as a C literal.
				if(code == 1)
					args[0] = CFloat(*(float*)(op - 4));
				opStack.Push(String.Format(opFormats[code], args));
			}
			// The last pushed expression is the result; GenerateCode calls this only for programs
			// with bytes.
			return (string)opStack.Pop();
		}

		unsafe private void GenerateCode(object sender, EventArgs e)
		{
			CodeGen codeGen = (CodeGen)sender;
			bool expand = codeGen.cbExpandInstrument.Checked;
			int ni = Module.g_instrumentCount, np = Module.g_bytePatternsCount, ns = Module.g_byteSequencesCount;
			// seq keeps only rows 0 to endSeq. Since LAST is endSeq * 16 + 15, P / 16 never
			// exceeds endSeq: endSeq 3 gives LAST 63 and 4 rows.
			int rows = endSeq + 1, maxLen = 1, progBytes = 0;
			StringBuilder c = new StringBuilder("/* generated player of the song */\n#include <math.h>\n#include <string.h>\n\n");
			c.Append("#define NI " + ni + "\n#define NP " + np + "\n#define NS " + ns + "\n#define STEP " + Module.g_stepLength);
			// Rows are 16 steps each: startSeq 1 and endSeq 3 give FIRST 16, LAST 63 and 48 steps
			// of STEP frames.
			c.Append("\n#define FIRST " + startSeq * 16 + "\n#define LAST " + (endSeq * 16 + 15) + "\n#define VOL " + CFloat(Module.g_masterVolume));
			c.Append("\n/* the mix buffer reaches the longest note; later echoes are cut, as in the program */\n#define MIX (128 * STEP)\n#define SONG_FRAMES ((LAST - FIRST + 1) * STEP)\n");
			// Starting at 1 keeps PL, and with it prog and S, nonzero in size when every program
			// is empty.
			for(int i = 0; i < ni; i++)
				maxLen = Math.Max(maxLen, Module.g_instruments[i].programLen);
			c.Append("#define PL " + maxLen + "\n\nstatic const signed char pat[NP][16] = {");
			for(int i = 0; i < np; i++)
				c.Append("\n\t" + CList(16, Module.g_bytePatterns[i].GetValue) + ",");
			c.Append("\n};\nstatic const signed char seq[NS][" + rows + "] = {");
			for(int i = 0; i < ns; i++)
				c.Append("\n\t" + CList(rows, Module.g_byteSequences[i].GetValue) + ",");
			c.Append("\n};\n/* note, length, volume */\nstatic const signed char ins[NI][3] = {");
			string plen = "", progs = "", values = "";
			for(int i = 0; i < ni; i++)
			{
				Instrument* ins = Module.g_instruments + i;
				c.Append("\n\t{" + ins->note + ", " + ins->noteLen + ", " + ins->volume + "},");
				plen += ins->programLen + ", ";
				progBytes += ins->programLen;
				// Shorter programs are padded with zeros to PL; the interpreter stops at plen[k],
				// so the padding never runs.
				progs += "\n\t" + CList(maxLen, j => j < ins->programLen ? ins->program[j] : (sbyte)0) + ",";
				// Empty programs get no case and fall through to return 0; Note already returns
				// early when plen[k] is 0.
				if(expand && ins->programLen > 0)
					values += "\tcase " + i + ": return " + ExpandProgram(ins) + ";\n";
			}
			c.Append("\n};\nstatic const int plen[NI] = {" + plen + "};\n");
			// Only the interpreter reads prog, so the expanded form leaves it out.
			if(!expand)
				c.Append("static const signed char prog[NI][PL] = {" + progs + "\n};\n");
			c.Append(cHelpers);
			c.Append(expand ? "\nstatic float Value(int k)\n{\n\tswitch (k) {\n" + values + "\t}\n\treturn 0;\n}\n" : cInterpreter);
			c.Append(cRenderer);
			// The async form needs CreateThread, which the _WIN32 block brings in through
			// windows.h.
			c.Append(codeGen.cbAsync.Checked ? "\n/* returns at once; a thread renders and plays */\nvoid PlaySong(void) { CreateThread(0, 0, Play, 0, 0, 0); }\n" : "\n/* renders, starts playing, returns */\nvoid PlaySong(void) { Play(0); }\n");
			// Closes the _WIN32 block opened in cRenderer, so Play and PlaySong exist only on
			// Windows.
			c.Append("#endif\n");
			// A multiline TextBox breaks lines only at "\r\n".
			codeGen.dfCode.Text = c.ToString().Replace("\n", "\r\n");
			// Song data is the size of pat, seq and ins: 2 patterns, 3 sequences of 4 rows and 2
			// instruments give 32 + 12 + 6 = 50 bytes.
			codeGen.dfMsg.Text = "Instruments: " + ni + "\r\nPatterns: " + np + "\r\nSequences: " + ns + "\r\nRows played: " + startSeq + " to " + endSeq + " (" + (endSeq - startSeq + 1) + ")\r\nSong data: "
				+ (np * 16 + ns * rows + ni * 3) + " bytes\r\nInstrument programs: " + progBytes + " bytes";
		}
	}
}
