/*
 * Exercises Form1's instrument menu and sequence grid through its private handlers and checks the
 * Module globals they change. Open starts with no instruments, no sequences and two patterns, then
 * adds the requested number of sequences with the add button.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static Buzzic.Tests.TestUtil;

namespace Buzzic.Tests
{
	[Collection("song")]
	public unsafe class MainWindowSongTests
	{
		static Form1 Open(int sequences)
		{
			Module.g_instrumentCount = 0;
			Module.g_byteSequencesCount = 0;
			Module.g_bytePatternsCount = 2;
			var form = new Form1();
			form.Show();
			for (int i = 0; i < sequences; i++)
				Call(form, "btnAddByteSequence_Click", null, EventArgs.Empty);
			return form;
		}

		// Clicks the grid cell of sequence s, row 0.
		static void Click(Form1 form, int s)
		{
			// The column of sequence s starts at (s + 1) * 60, so s = 1 clicks at x 121; y 17
			// falls in row 0.
			Call(form, "panelByte_MouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, (s + 1) * 60 + 1, 17, 0));
		}

		[Fact]
		public void InstrumentsAreAddedRenamedMovedAndRemoved()
		{
			var form = Open(0);
			var boxes = Field<GroupBox>(form, "groupBoxInstruments").Controls;
			Func<int, TextBox> box = i => boxes.Cast<TextBox>().First(t => (int)t.Tag == i);
			Call(form, "menuItem7_Click", null, EventArgs.Empty);
			Call(form, "menuItem7_Click", null, EventArgs.Empty);
			Assert.Equal(45, Module.g_instruments[1].note);
			Assert.Equal(100, Module.g_instruments[1].volume);
			box(1).Text = "Bass";
			box(1).Focus();
			// Moves the focused instrument up: Bass becomes instrument 0 and the focus follows its
			// box.
			Call(form, "menuItem22_Click", null, EventArgs.Empty);
			Assert.Equal("Bass", Module.GetInstrumentName(Module.g_instruments));
			Assert.True(box(0).Focused);
			// Removes Bass, leaving the instrument named Instrument 1 in slot 0 and in box 0.
			Call(form, "menuItem8_Click", null, EventArgs.Empty);
			Assert.Equal(1, Module.g_instrumentCount);
			Assert.Equal("Instrument 1", box(0).Text);
			Assert.Equal("Instrument 1", Module.GetInstrumentName(Module.g_instruments));
			form.Close();
		}

		[Fact]
		public void SequencesTakeKeysAndRemoveShiftsThem()
		{
			var form = Open(3);
			Click(form, 1);
			foreach (char c in "1z ")
				Call(form, "panelByte_KeyPress", null, new KeyPressEventArgs(c));
			// The three keys leave 2 in row 0, and row 1 stays at 0.
			Assert.Equal(2, Module.g_byteSequences[1][0]);
			Assert.Equal(0, Module.g_byteSequences[1][1]);
			Module.g_byteSequences[2][0] = 1;
			Click(form, 1);
			Call(form, "btnRemoveByteSequence_Click", null, EventArgs.Empty);
			Assert.Equal(2, Module.g_byteSequencesCount);
			Assert.Equal("Sequence 3", Field<string[]>(form, "byteSequenceNames")[1]);
			Assert.Equal(1, Module.g_byteSequences[1][0]);
			form.Close();
		}

		[Fact]
		public void RemovingASequenceCorrectsEveryStreamValue()
		{
			var form = Open(3);
			Call(form, "menuItem7_Click", null, EventArgs.Empty);
			Instrument* ins = Module.g_instruments;
			ins->note = -1;
			ins->noteLen = -2;
			ins->volume = -3;
			ins->opCount = 3;
			float[] values = { -3, -3, 50 };
			for (int k = 0; k < 3; k++)
			{
				Module.GetOperation(ins, k)->type = k == 1 ? 1 : 0;
				Module.GetOperation(ins, k)->param[0] = values[k];
			}
			Click(form, 1);
			Call(form, "btnRemoveByteSequence_Click", null, EventArgs.Empty);
			// Stream values are -1 minus the sequence: note -1 keeps sequence 0, noteLen -2
			// pointed at the removed one and becomes 0, and volume -3 moves to -2.
			Assert.Equal(new sbyte[] { -1, 0, -2 }, new[] { ins->note, ins->noteLen, ins->volume });
			// Only the type 0 operations' parameters are renumbered: -3 becomes -2, the type 1
			// operation keeps -3, and 50 is a plain value.
			Assert.Equal(new float[] { -2, -3, 50 }, Enumerable.Range(0, 3).Select(k => Module.GetOperation(ins, k)->param[0]));
			form.Close();
		}

		[Fact]
		public void RowsInsertedAndDeletedAtTheLastRow()
		{
			var form = Open(3);
			Field<VScrollBar>(form, "byteScroll").Value = 255;
			// With the view at row 255, the press and the moves select row 255 of sequences 0 and
			// 1.
			Call(form, "panelByte_MouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, 61, 17, 0));
			foreach (int x in new[] { 61, 121 })
				Call(form, "panelByte_MouseMove", null, new MouseEventArgs(MouseButtons.Left, 1, x, 17, 0));
			for (int s = 0; s < 3; s++)
			{
				Module.g_byteSequences[s][254] = 1;
				Module.g_byteSequences[s][255] = 2;
			}
			Call(form, "InsertDeleteSeqRow", true);
			// Inserting at row 255 pushes the 2 off the end and leaves 0 there; sequence 2,
			// outside the selection, keeps 1 and 2.
			Assert.Equal(new sbyte[] { 1, 0, 1, 0, 1, 2 }, new[] { 0, 1, 2 }.SelectMany(s => Module.g_byteSequences[s].Skip(254)));
			Module.g_byteSequences[0][255] = 2;
			Call(form, "InsertDeleteSeqRow", false);
			// Deleting the last row fills it with 0 and leaves row 254 alone.
			Assert.Equal(0, Module.g_byteSequences[0][255]);
			Assert.Equal(1, Module.g_byteSequences[0][254]);
			form.Close();
		}
	}
}
