/*
 * Saves and loads a song as one binary file: a four-byte ASCII tag, a version number, the player
 * settings, the pattern and sequence tables with their names, and each instrument as the raw bytes
 * of its struct. SaveFile and LoadFile must keep the same field order and types, since only
 * position tells the fields apart; WriteTable and ReadTable are the matching halves for the two
 * tables. After either one, ShowCurrentFile records the path so a plain save writes back to it,
 * and LoadFile also rebuilds the instrument boxes and redraws the views from the new module state.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace Buzzic
{
	public partial class Form1
	{
		private const string FileTag = "BZIC";

		unsafe private void SaveFile(string fileName)
		{
			using(BinaryWriter w = new BinaryWriter(File.Create(fileName)))
			{
				w.Write(Encoding.ASCII.GetBytes(FileTag));
				w.Write(1);	// version
				w.Write(dfBPM.Value);
				w.Write(sbVolume.Value);
				w.Write(startSeq);
				w.Write(endSeq);
				w.Write(cbLooping.Checked);
				WriteTable(w, Module.g_bytePatternsCount, BytePatternsEditor.bytePatternNames, Module.g_bytePatterns);
				WriteTable(w, Module.g_byteSequencesCount, byteSequenceNames, Module.g_byteSequences);
				w.Write(Module.g_instrumentCount);
				// Each instrument goes out as sizeof(Instrument) bytes copied from unmanaged
				// memory, so the file follows the struct's layout byte for byte.
				byte[] ins = new byte[sizeof(Instrument)];
				for(int i = 0; i < Module.g_instrumentCount; i++)
				{
					Marshal.Copy((IntPtr)(Module.g_instruments + i), ins, 0, ins.Length);
					w.Write(ins);
				}
			}
			ShowCurrentFile(fileName);
		}

		private static void WriteTable(BinaryWriter w, int count, string[] names, sbyte[][] rows)
		{
			w.Write(count);
			for(int i = 0; i < count; i++)
			{
				w.Write(names[i]);
				// The cast through object lets the runtime treat the sbyte row as a byte array, so
				// the whole row is written raw; ReadTable reads back exactly rows[i].Length bytes,
				// so row lengths must match between save and load.
				w.Write((byte[])(object)rows[i]);
			}
		}

		private static int ReadTable(BinaryReader r, string[] names, sbyte[][] rows)
		{
			int count = r.ReadInt32();
			for(int i = 0; i < count; i++)
			{
				// Names come back as the length-prefixed strings that WriteTable wrote.
				names[i] = r.ReadString();
				Buffer.BlockCopy(r.ReadBytes(rows[i].Length), 0, rows[i], 0, rows[i].Length);
			}
			return count;
		}

		private void ShowCurrentFile(string fileName)
		{
			currentFile = fileName;
			Text = "Buzzic - " + Path.GetFileName(fileName);
		}

		/// <summary>
		/// Reads a song saved by SaveFile and shows it; returns false, changing nothing, when the
		/// file does not start with the song tag.
		/// </summary>
		unsafe private bool LoadFile(string fileName)
		{
			using(BinaryReader r = new BinaryReader(File.OpenRead(fileName)))
			{
				if(Encoding.ASCII.GetString(r.ReadBytes(4)) != FileTag)
					return false;
				r.ReadInt32();	// version, only 1 so far
				dfBPM.Value = r.ReadDecimal();
				sbVolume.Value = r.ReadInt32();
				startSeq = r.ReadInt32();
				endSeq = r.ReadInt32();
				cbLooping.Checked = r.ReadBoolean();
				Module.g_bytePatternsCount = ReadTable(r, BytePatternsEditor.bytePatternNames, Module.g_bytePatterns);
				Module.g_byteSequencesCount = ReadTable(r, byteSequenceNames, Module.g_byteSequences);
				Module.g_instrumentCount = r.ReadInt32();
				for(int i = 0; i < Module.g_instrumentCount; i++)
					Marshal.Copy(r.ReadBytes(sizeof(Instrument)), 0, (IntPtr)(Module.g_instruments + i), sizeof(Instrument));
			}
			ShowCurrentFile(fileName);
			RebuildInstrumentBoxes();
			RedrawByteSequences();
			foreach(Form f in OwnedForms)
				if(f is BytePatternsEditor)
					((BytePatternsEditor)f).RefreshFormPatterns(0);
			return true;
		}

		private void menuItem3_Click(object sender, System.EventArgs e)
		{
			if(DialogResult.Cancel == openFileDialog1.ShowDialog(null))
				return;

			if(!LoadFile(openFileDialog1.FileName))
				MessageBox.Show("\"" + openFileDialog1.FileName + "\" is not a song file.", "Open", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		private void menuItem4_Click(object sender, System.EventArgs e)
		{
			if(currentFile == null)
				menuItem10_Click(sender, e);
			else
				SaveFile(currentFile);
		}
	}
}
