/*
 * Drives the form's play path end to end on a one-row song set up in the shared Module statics. It
 * checks the WAV file written and that playback stops by itself, and checks the spectrum analyser
 * against a pure tone. Private form members are reached by reflection through TestUtil.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static Buzzic.Tests.TestUtil;

namespace Buzzic.Tests
{
	/// <summary>
	/// Tests in the same xUnit collection never run in parallel, and both test classes here rewrite
	/// the same static song state.
	/// </summary>
	[Collection("song")]
	public unsafe class PlayerTests
	{
		// One row at 300 BPM: instrument 0 (Note -> Sin) plays sequence 0's pattern 0, note 45 on its first step.
		static void OneRowSong()
		{
			// 300 BPM at four steps per beat and 44100 Hz gives 2646000 / 1200 = 2205 frames per
			// step.
			Module.g_stepLength = 44100 * 60 / (300 * 4);
			Module.g_bytePatternsCount = 1;
			Module.g_bytePatterns[0] = new sbyte[16];
			Module.g_bytePatterns[0][0] = 45;
			Module.g_byteSequencesCount = 1;
			Module.g_byteSequences[0] = new sbyte[256];
			Module.g_byteSequences[0][0] = 1;
			Module.g_instrumentCount = 1;
			Instrument* ins = Module.g_instruments;
			*ins = default(Instrument);
			ins->note = -1;
			ins->noteLen = 1;
			ins->volume = 100;
			ins->opCount = 2;
			Module.GetOperation(ins, 0)->type = 2;
			Module.GetOperation(ins, 1)->type = 4;
			Module.GetOperation(ins, 1)->input[0] = 0;
		}

		[Fact]
		public void PlayWritesTheRangeToWav()
		{
			OneRowSong();
			string file = Path.GetTempFileName();
			using (var form = new Form1())
			{
				form.Show();
				SetField(form, "writeToWAV", true);
				Field<SaveFileDialog>(form, "saveFileDialog2").FileName = file;
				Call(form, "btnPlay_Click", form, EventArgs.Empty);
				Field<Thread>(form, "playThread").Join();
				Assert.False(Field<bool>(form, "writeToWAV"));
				form.Close();
			}
			byte[] wav = File.ReadAllBytes(file);
			File.Delete(file);
			// Sixteen steps of 2205 frames, at four bytes per stereo 16-bit frame, give 141120
			// data bytes after the 44-byte WAV header, whose data size field sits at offset 40.
			int dataBytes = 16 * Module.g_stepLength * 4;
			Assert.Equal(44 + dataBytes, wav.Length);
			Assert.Equal(dataBytes, BitConverter.ToInt32(wav, 40));
			Assert.True(Enumerable.Range(0, dataBytes / 2).Max(i => Math.Abs(BitConverter.ToInt16(wav, 44 + 2 * i))) > 30000);
		}

		[Fact]
		public void PlayStopsAtTheEndWithoutLoop()
		{
			OneRowSong();
			using (var form = new Form1())
			{
				form.Show();
				Call(form, "btnPlay_Click", form, EventArgs.Empty);
				// Polls for up to about three seconds, pumping the message loop so the form keeps
				// handling events until its play thread field is cleared.
				for (int i = 0; i < 300 && Field<Thread>(form, "playThread") != null; i++)
				{
					Application.DoEvents();
					Thread.Sleep(10);
				}
				Assert.Null(Field<Thread>(form, "playThread"));
				Assert.Equal(4, Field<Button>(form, "btnPlay").ImageIndex);
				form.Close();
			}
		}

		[Fact]
		public void SpectrumPeaksAtTheSinesFrequency()
		{
			float[] sine = new float[Module.OUTPUT_FRAMES * 2];
			for (int i = 0; i < sine.Length; i++)
				sine[i] = (float)Math.Sin(2 * Math.PI * 1000 * (i / 2) / 44100);
			Module.KeepOutput(sine, sine.Length);
			float[] mag = FreqAnalyzer.Spectrum();
			int peak = Array.IndexOf(mag, mag.Max());
			Assert.InRange(Module.Index_to_frequency(Module.OUTPUT_FRAMES, (uint)peak) * 44100, 990, 1010);
		}
	}
}
