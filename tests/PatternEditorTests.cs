/*
 * Tests BytePatternsEditor through its private handlers and text boxes, with a Form1 as its owner.
 * WithEditor empties the pattern and sequence counts, shows the editor, runs the job and closes
 * the editor. The tests cover typed values, removing a row or a pattern, and interpolation between
 * marked rows.
 */
using System;
using System.Windows.Forms;
using Xunit;
using static Buzzic.Tests.TestUtil;

namespace Buzzic.Tests
{
	[Collection("song")]
	public class PatternEditorTests
	{
		static void WithEditor(Action<BytePatternsEditor> job)
		{
			Module.g_bytePatternsCount = 0;
			Module.g_byteSequencesCount = 0;
			using (var owner = new Form1())
			{
				var bpe = new BytePatternsEditor();
				bpe.Owner = owner;
				bpe.Show();
				job(bpe);
				bpe.Close();
			}
		}

		[Fact]
		public void AddedPatternTakesTypedValues()
		{
			WithEditor(bpe =>
			{
				Call(bpe, "btnAddPattern_Click", null, EventArgs.Empty);
				Call(bpe, "btnAddPattern_Click", null, EventArgs.Empty);
				var tb = Field<TextBox[]>(bpe, "tb");
				tb[3].Text = "57";
				tb[4].Text = "x";
				tb[5].Text = "300";
				// Typed text is clamped: "x" gives 0 and "300" gives 127, the largest sbyte.
				Assert.Equal(new sbyte[] { 0, 0, 0, 57, 0, 127 }, new ArraySegment<sbyte>(Module.g_bytePatterns[1], 0, 6));
				Assert.Equal("C-5", Field<TextBox[]>(bpe, "tb1")[3].Text);
				Assert.Equal("Pattern 1", BytePatternsEditor.bytePatternNames[1]);

				// Ctrl+D in a note box removes the row; the key press that the framework sends
				// after an unsuppressed key down must not clear the row that moved up.
				var tb1 = Field<TextBox[]>(bpe, "tb1");
				var down = new KeyEventArgs(Keys.D | Keys.Control);
				Call(bpe, "tb1_KeyDown", tb1[2], down);
				if (!down.SuppressKeyPress)
					Call(bpe, "tb1_KeyPress", tb1[2], new KeyPressEventArgs('\x04'));
				Assert.Equal(new sbyte[] { 0, 0, 57, 0, 127, 0 }, new ArraySegment<sbyte>(Module.g_bytePatterns[1], 0, 6));
			});
		}

		[Fact]
		public void RemovingPatternKeepsSequencesPlaying()
		{
			WithEditor(bpe =>
			{
				for (int i = 0; i < 3; i++)
				{
					Call(bpe, "btnAddPattern_Click", null, EventArgs.Empty);
					Module.g_bytePatterns[i][0] = (sbyte)(10 + i);
				}
				Module.g_byteSequencesCount = 2;
				Array.Clear(Module.g_byteSequences[0], 0, 256);
				Array.Clear(Module.g_byteSequences[1], 0, 256);
				sbyte[] seq = { 1, 2, 3, 0, 2 };
				seq.CopyTo(Module.g_byteSequences[0], 0);
				seq.CopyTo(Module.g_byteSequences[1], 251);
				Field<ComboBox>(bpe, "cmbCurPattern").SelectedIndex = 1;
				// Removes the pattern at index 1, which the sequences hold as cell 2.
				Call(bpe, "btnRemovePattern_Click", null, EventArgs.Empty);

				Assert.Equal(2, Module.g_bytePatternsCount);
				Assert.Equal(12, Module.g_bytePatterns[1][0]);
				Assert.Equal("Pattern 2", BytePatternsEditor.bytePatternNames[1]);
				// Cells of 2 become empty and cells of 3 become 2, at both ends of the sequences.
				sbyte[] played = { 1, 0, 2, 0, 0 };
				Assert.Equal(played, new ArraySegment<sbyte>(Module.g_byteSequences[0], 0, 5));
				Assert.Equal(played, new ArraySegment<sbyte>(Module.g_byteSequences[1], 251, 5));
			});
		}

		[Fact]
		public void InterpolationFillsBetweenMarks()
		{
			WithEditor(bpe =>
			{
				Call(bpe, "btnAddPattern_Click", null, EventArgs.Empty);
				Call(bpe, "btnAddPattern_Click", null, EventArgs.Empty);
				sbyte[] p = Module.g_bytePatterns[1];
				p[4] = 100;
				p[7] = 5;
				p[10] = 20;
				void Interpolate(int marks, int a, int b)
				{
					// Shift+click can't be held in a test: the marks are set as tb_MouseDown sets them.
					SetField(bpe, "interpSelection", marks - 1);
					SetField(bpe, "interpPattern", 1);
					// interpSelectedBoxes holds the marked rows in the order they were clicked.
					Field<int[]>(bpe, "interpSelectedBoxes")[0] = a;
					Field<int[]>(bpe, "interpSelectedBoxes")[1] = b;
					Call(bpe, "btnInterpolate_Click", null, EventArgs.Empty);
				}
				// A single mark interpolates nothing, so row 7 keeps its 5.
				Interpolate(1, 10, 4);
				Assert.Equal(5, p[7]);
				// Marked bottom row first: the line still runs from row 4 to row 10.
				Interpolate(2, 10, 4);
				// Going from 100 at row 4 to 20 at row 10 steps by -80 / 6 = -13.33 per row and
				// rounds to 87, 73, 60, 47 and 33, overwriting row 7's 5.
				Assert.Equal(new sbyte[] { 0, 100, 87, 73, 60, 47, 33, 20, 0 }, new ArraySegment<sbyte>(p, 3, 9));
				// The text box of row 6 shows the new value.
				Assert.Equal("73", Field<TextBox[]>(bpe, "tb")[6].Text);
			});
		}
	}
}
