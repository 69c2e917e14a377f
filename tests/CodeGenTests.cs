/*
 * Checks that the C code from the code generator window renders the same samples as the program
 * itself. The test fills the Module song globals with two patterns, one sequence and two
 * instruments built by Op, then sets the BPM and row range on a Form1. Run compiles each generated
 * text with gcc and a small main, and Read loads its samples. Both the plain and the expanded code
 * are compared with the WAV the form writes for the same rows.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static Buzzic.Tests.TestUtil;
using static Module;

namespace Buzzic.Tests
{
	[Collection("song")]
	public unsafe class CodeGenTests
	{
		// Appends an operation: its inputs (indexes of earlier operations), then its parameters.
		static void Op(Instrument* ins, int type, params float[] v)
		{
			// The post-increment takes the next free slot and counts it, so operations are
			// numbered in the order they are added and inputs can only name earlier calls.
			Operation* op = GetOperation(ins, ins->opCount++);
			op->type = type;
			// The kind's input count splits v: with two inputs, Op(ins, t, 3, 4, 0.5f) links
			// operations 3 and 4 and sets param[0] to 0.5.
			int n = OpKindOf(type).Inputs;
			for (int i = 0; i < v.Length; i++)
				if (i < n) op->input[i] = (int)v[i]; else op->param[i - n] = v[i];
		}

		// Compiles the code with a main that writes RenderSong's samples, runs it, and reads them.
		static short[] Run(string dir, string code)
		{
			// fwrite with 4-byte items writes SONG_FRAMES stereo frames of two shorts each to
			// s.raw.
			File.WriteAllText(dir + "/s.c", code + "#include <stdio.h>\nstatic short b[SONG_FRAMES * 2];\n"
				+ "int main(void) { RenderSong(b); fwrite(b, 4, SONG_FRAMES, fopen(\"s.raw\", \"wb\")); return 0; }\n");
			var p = Process.Start(new ProcessStartInfo("sh", "-c \"gcc -o s s.c -lm && ./s\"") { WorkingDirectory = dir });
			p.WaitForExit();
			Assert.Equal(0, p.ExitCode);
			return Read(dir + "/s.raw", 0);
		}

		static short[] Read(string file, int skip)
		{
			byte[] raw = File.ReadAllBytes(file);
			short[] s = new short[(raw.Length - skip) / 2];
			Buffer.BlockCopy(raw, skip, s, 0, s.Length * 2);
			return s;
		}

		[Fact]
		public void GeneratedCodeRendersAsTheProgram()
		{
			g_masterVolume = 0.8f;
			g_bytePatternsCount = 2;
			g_bytePatterns[0] = new sbyte[] { 45, 0, 0, 0, 52, 0, 0, 0, 57, 0, 0, 0, 50, 0, 0, 0 };
			g_bytePatterns[1] = new sbyte[] { 40, 0, 47, 0, 0, 0, 0, 0, 45, 0, 0, 0, 0, 0, 0, 0 };
			g_byteSequencesCount = 1;
			g_byteSequences[0] = new sbyte[256];
			// Cells hold the pattern number plus one, so rows 1 and 2 play patterns 0 and 1, and
			// row 0 stays empty.
			g_byteSequences[0][1] = 1;
			g_byteSequences[0][2] = 2;
			g_instrumentCount = 2;
			Instrument* a = g_instruments, b = a + 1;
			*a = new Instrument { note = -1, noteLen = 3, volume = 80 };
			Op(a, 2, 0); Op(a, 5, 0); Op(a, 1, 0.2f); Op(a, 1, 0.6f); Op(a, 12, 1, 2, 3);
			Op(a, 16, 4, 1, 50, 2); Op(a, 11, 5, 10, 20, 70, 20); Op(a, 0, -1); Op(a, 9, 6, 7);
			*b = new Instrument { note = 50, noteLen = 1, volume = 60 };
			Op(b, 2, 12); Op(b, 18, 0); Op(b, 2, 0); Op(b, 4, 2); Op(b, 10, 1, 3); Op(b, 2, -12); Op(b, 19, 5); Op(b, 3);
			Op(b, 7, 7); Op(b, 9, 6, 8); Op(b, 10, 4, 9); Op(b, 6); Op(b, 1, 0.1f); Op(b, 9, 11, 12); Op(b, 10, 10, 13);
			Op(b, 1, 0.5f); Op(b, 1, 0.3f); Op(b, 13, 14, 15, 16); Op(b, 8, 17, 30, 60); Op(b, 17); Op(b, 1, -0.25f);
			Op(b, 9, 19, 20); Op(b, 10, 18, 21); Op(b, 1, 0.3f); Op(b, 15, 22, 23);
			string dir = Directory.CreateDirectory(Path.GetTempPath() + Guid.NewGuid()).FullName;
			using (var form = new Form1())
			using (var codeGen = new CodeGen())
			{
				form.Show();
				Field<NumericUpDown>(form, "dfBPM").Value = 300;
				// Plays rows 1 to 2, which the summary's "Rows played" line expects.
				SetField(form, "startSeq", 1);
				SetField(form, "endSeq", 2);
				Assert.True((bool)Call(form, "RecompileInstruments"));
				codeGen.GenerateCode += (s, e) => Call(form, "GenerateCode", s, e);
				codeGen.Show();
				Assert.Equal("Instruments: 2\r\nPatterns: 2\r\nSequences: 1\r\nRows played: 1 to 2 (2)\r\nSong data: 41 bytes\r\nInstrument programs: 76 bytes", codeGen.dfMsg.Text);
				short[] plain = Run(dir, codeGen.dfCode.Text);
				codeGen.cbExpandInstrument.Checked = true;
				Assert.DoesNotContain("switch (g[", codeGen.dfCode.Text);
				short[] expanded = Run(dir, codeGen.dfCode.Text);
				// The program's own WAV output of the same range.
				SetField(form, "writeToWAV", true);
				Field<SaveFileDialog>(form, "saveFileDialog2").FileName = dir + "/s.wav";
				Call(form, "btnPlay_Click", form, EventArgs.Empty);
				Field<Thread>(form, "playThread").Join();
				short[] own = Read(dir + "/s.wav", 44);
				// d adds, for each sample, the larger squared error of the two renders; it must
				// stay under 1e-4 of the song's energy, that is 40 dB down.
				double song = 0, d = 0;
				Assert.Equal(own.Length * 2, plain.Length + expanded.Length);
				for (int i = 0; i < own.Length; i++)
				{
					song += (double)own[i] * own[i];
					d += Math.Max(Math.Pow(own[i] - plain[i], 2), Math.Pow(own[i] - expanded[i], 2));
				}
				Assert.True(song > 0 && d < song * 1e-4, d / song + "");
				codeGen.Close();
				form.Close();
			}
			Directory.Delete(dir, true);
		}
	}
}
