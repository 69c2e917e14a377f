/*
 * Round-trips a song through Form1's SaveFile and LoadFile, and checks that a plain text file is
 * refused. The save test sets values at the edges of the song arrays, names and window settings,
 * wipes them after saving, then expects a second form to load all of them back. Song snapshots the
 * raw bytes of all MAX_INSTRUMENTS instruments from unmanaged memory, so instruments are compared
 * byte for byte.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;
using static Buzzic.Tests.TestUtil;

namespace Buzzic.Tests
{
	[Collection("song")]
	public unsafe class FilesTests
	{
		static byte[] Song()
		{
			var bytes = new byte[Module.MAX_INSTRUMENTS * sizeof(Instrument)];
			Marshal.Copy((System.IntPtr)Module.g_instruments, bytes, 0, bytes.Length);
			return bytes;
		}

		[Fact]
		public void SavedSongOpensAsItWas()
		{
			string file = Path.GetTempFileName();
			// The last pattern row, the last sequence row and a negative stream volume test the
			// edges of each field.
			Module.g_bytePatternsCount = Module.g_byteSequencesCount = Module.g_instrumentCount = 1;
			BytePatternsEditor.bytePatternNames[0] = "Bass";
			Module.g_bytePatterns[0][15] = 45;
			Module.g_byteSequences[0][255] = 1;
			Instrument* ins = Module.g_instruments;
			Module.SetInstrumentName(ins, "Lead");
			ins->volume = -1;
			ins->opCount = 2;
			Module.GetOperation(ins, 1)->type = 4;
			Module.GetOperation(ins, 1)->input[0] = 0;
			Module.GetOperation(ins, 0)->param[0] = 440f;
			byte[] song = Song();
			using (var form = new Form1())
			{
				form.Show();
				Field<string[]>(form, "byteSequenceNames")[0] = "Melody";
				Field<NumericUpDown>(form, "dfBPM").Value = 140;
				// A volume slider at 70 must load back as a g_masterVolume of 0.7.
				Field<HScrollBar>(form, "sbVolume").Value = 70;
				Field<CheckBox>(form, "cbLooping").Checked = true;
				Call(form, "SaveFile", file);
				Assert.Equal("Buzzic - " + Path.GetFileName(file), form.Text);
				form.Close();
			}
			Module.g_bytePatternsCount = Module.g_byteSequencesCount = Module.g_instrumentCount = 0;
			BytePatternsEditor.bytePatternNames[0] = null;
			Module.g_bytePatterns[0][15] = Module.g_byteSequences[0][255] = 0;
			*ins = default(Instrument);
			// Reset to 1 so that the 0.7 check proves the load set it.
			Module.g_masterVolume = 1;
			using (var form = new Form1())
			{
				form.Show();
				Assert.True((bool)Call(form, "LoadFile", file));
				Assert.Equal("Melody", Field<string[]>(form, "byteSequenceNames")[0]);
				Assert.Equal(140, Field<NumericUpDown>(form, "dfBPM").Value);
				Assert.Equal(0.7f, Module.g_masterVolume, 3);
				Assert.True(Field<CheckBox>(form, "cbLooping").Checked);
				Assert.Equal(file, Field<string>(form, "currentFile"));
				form.Close();
			}
			Assert.Equal(new[] { 1, 1, 1 }, new[] { Module.g_bytePatternsCount, Module.g_byteSequencesCount, Module.g_instrumentCount });
			Assert.Equal("Bass", BytePatternsEditor.bytePatternNames[0]);
			Assert.Equal(45, Module.g_bytePatterns[0][15]);
			Assert.Equal(1, Module.g_byteSequences[0][255]);
			// Compares every instrument byte, including unused operation slots, against the
			// snapshot taken before saving.
			Assert.Equal(song, Song());
			File.Delete(file);
		}

		[Fact]
		public void TextFileIsRefusedAndChangesNothing()
		{
			string file = Path.GetTempFileName();
			File.WriteAllText(file, "just some notes\n");
			Module.g_bytePatternsCount = 3;
			using (var form = new Form1())
			{
				form.Show();
				// LoadFile reports false, and the count, title and current file must stay as they
				// were.
				Assert.False((bool)Call(form, "LoadFile", file));
				Assert.Equal(3, Module.g_bytePatternsCount);
				Assert.Equal("Buzzic", form.Text);
				Assert.Null(Field<string>(form, "currentFile"));
				form.Close();
			}
			File.Delete(file);
		}
	}
}
