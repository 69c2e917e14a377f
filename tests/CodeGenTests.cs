using System;
using System.Diagnostics;
using System.IO;
using Xunit;
using static Buzzic.Tests.TestUtil;

namespace Buzzic.Tests
{
	[Collection("song")]
	public unsafe class CodeGenTests
	{
		// Appends an operation: its inputs (indexes of earlier operations), then its parameters.
		static void Op(Instrument* ins, int type, params float[] v)
		{
			Operation* op = Module.GetOperation(ins, ins->opCount++);
			op->type = type;
			int n = Module.OpKindOf(type).Inputs;
			for (int i = 0; i < v.Length; i++)
				if (i < n) op->input[i] = (int)v[i]; else op->param[i - n] = v[i];
		}

		static Instrument* Ins(int i, sbyte note, sbyte len, sbyte vol)
		{
			Instrument* ins = Module.g_instruments + i;
			*ins = default(Instrument);
			ins->note = note; ins->noteLen = len; ins->volume = vol;
			return ins;
		}

		static short[] Run(string dir, string file, string code)
		{
			File.WriteAllText(Path.Combine(dir, "song.c"), code);
			File.WriteAllText(Path.Combine(dir, "main.c"), "#include <stdio.h>\n#include \"song.c\"\nstatic short b[SONG_FRAMES * 2];\n"
				+ "int main(void) { RenderSong(b); fwrite(b, 4, SONG_FRAMES, fopen(\"out.raw\", \"wb\")); return 0; }\n");
			foreach (string cmd in new[] { "gcc -Wall -O2 -o " + file + " main.c -lm", "./" + file })
			{
				var p = Process.Start(new ProcessStartInfo("/bin/sh", "-c \"" + cmd + "\"") { WorkingDirectory = dir, UseShellExecute = false });
				p.WaitForExit();
				Assert.Equal(0, p.ExitCode);
			}
			byte[] raw = File.ReadAllBytes(Path.Combine(dir, "out.raw"));
			short[] s = new short[raw.Length / 2];
			Buffer.BlockCopy(raw, 0, s, 0, raw.Length);
			return s;
		}

		// The song as design.md's "Playing" mixes it, rows 1 to 2.
		static short[] Mix(int mixFrames)
		{
			int step = Module.g_stepLength, n = 0;
			short[] o = new short[32 * step * 2];
			float[] mix = new float[mixFrames * 2];
			fixed (float* b = mix)
				for (int p = 16; p < 48; p++)
				{
					for (int i = 0; i < Module.g_instrumentCount; i++)
						Module.RenderNote(Module.g_instruments + i, p, b, mixFrames);
					for (int i = 0; i < step * 2; i++)
						o[n++] = (short)(Module.CutLevel(mix[i] * Module.g_masterVolume, 1) * 32767);
					Array.Copy(mix, step * 2, mix, 0, mix.Length - step * 2);
					Array.Clear(mix, mix.Length - step * 2, step * 2);
				}
			return o;
		}

		[Fact]
		public void GeneratedCodeRendersAsTheProgram()
		{
			Module.g_stepLength = 2205;
			Module.g_masterVolume = 0.8f;
			Module.g_bytePatternsCount = 2;
			Module.g_bytePatterns[0] = new sbyte[] { 45, 0, 0, 0, 52, 0, 0, 0, 57, 0, 0, 0, 50, 0, 0, 0 };
			Module.g_bytePatterns[1] = new sbyte[] { 40, 0, 47, 0, 0, 0, 0, 0, 45, 0, 0, 0, 0, 0, 0, 0 };
			Module.g_byteSequencesCount = 1;
			Module.g_byteSequences[0] = new sbyte[256];
			Module.g_byteSequences[0][1] = 1;
			Module.g_byteSequences[0][2] = 2;
			Module.g_instrumentCount = 2;
			Instrument* a = Ins(0, -1, 3, 80);
			Op(a, 2, 0); Op(a, 5, 0); Op(a, 1, 0.2f); Op(a, 1, 0.6f); Op(a, 12, 1, 2, 3);
			Op(a, 16, 4, 1, 50, 2); Op(a, 11, 5, 10, 20, 70, 20); Op(a, 0, -1); Op(a, 9, 6, 7);
			Instrument* b = Ins(1, 50, 1, 60);
			Op(b, 2, 12); Op(b, 18, 0); Op(b, 2, 0); Op(b, 4, 2); Op(b, 10, 1, 3); Op(b, 2, -12); Op(b, 19, 5); Op(b, 3);
			Op(b, 7, 7); Op(b, 9, 6, 8); Op(b, 10, 4, 9); Op(b, 6); Op(b, 1, 0.1f); Op(b, 9, 11, 12); Op(b, 10, 10, 13);
			Op(b, 1, 0.5f); Op(b, 1, 0.3f); Op(b, 13, 14, 15, 16); Op(b, 8, 17, 30, 60); Op(b, 17); Op(b, 1, -0.25f);
			Op(b, 9, 19, 20); Op(b, 10, 18, 21); Op(b, 1, 0.3f); Op(b, 15, 22, 23);
			string dir = Path.Combine(Path.GetTempPath(), "codegen" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			using (var form = new Form1())
			using (var codeGen = new CodeGen())
			{
				form.GetType().GetField("startSeq", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(form, 1);
				form.GetType().GetField("endSeq", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(form, 2);
				Assert.True((bool)Call(form, "RecompileInstruments"));
				codeGen.GenerateCode += (s, e) => Call(form, "GenerateCode", s, e);
				codeGen.Show();
				Assert.Equal("Instruments: 2\r\nPatterns: 2\r\nSequences: 1\r\nRows played: 1 to 2 (2)\r\nSong data: 41 bytes\r\nInstrument programs: 76 bytes", codeGen.dfMsg.Text);
				short[] plain = Run(dir, "plain", codeGen.dfCode.Text);
				codeGen.cbExpandInstrument.Checked = true;
				Assert.DoesNotContain("switch (g[pc++])", codeGen.dfCode.Text);
				short[] expanded = Run(dir, "expanded", codeGen.dfCode.Text);
				short[] own = Mix(256 * Module.g_stepLength);
				double song = 0, d1 = 0, d2 = 0;
				Assert.Equal(own.Length, plain.Length);
				Assert.Equal(own.Length, expanded.Length);
				for (int i = 0; i < own.Length; i++)
				{
					song += (double)own[i] * own[i];
					d1 += Math.Pow(own[i] - plain[i], 2);
					d2 += Math.Pow(own[i] - expanded[i], 2);
				}
				Assert.True(song > 0);
				Assert.True(d1 < song * 1e-4 && d2 < song * 1e-4, d1 / song + " " + d2 / song);
				codeGen.Close();
			}
			Directory.Delete(dir, true);
		}
	}
}
