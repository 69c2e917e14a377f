/*
 * Drives InstrumentEditor's private drag-drop and mouse handlers on instrument 0 and checks the
 * operations they write. NewEditor empties instrument 0 first. Drop converts panel coordinates to
 * screen ones, since DragEventArgs carries screen coordinates, and drops a tree node whose text
 * names the operation kind. Mouse passes panel coordinates as they are.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;
using static Buzzic.Tests.TestUtil;

namespace Buzzic.Tests
{
	[Collection("song")]
	public unsafe class InstrumentEditorTests
	{
		static InstrumentEditor NewEditor()
		{
			Module.g_instrumentCount = 1;
			Module.g_byteSequencesCount = 0;
			Module.g_instruments->opCount = 0;
			var editor = new InstrumentEditor(0, new string[64]);
			editor.Show();
			return editor;
		}

		static void Drop(InstrumentEditor editor, string kind, int x, int y)
		{
			Point p = Field<Panel>(editor, "pic").PointToScreen(new Point(x, y));
			Call(editor, "pic_DragDrop", null, new DragEventArgs(new DataObject(new TreeNode(kind)), 0, p.X, p.Y, DragDropEffects.Move, DragDropEffects.Move));
		}

		static void Mouse(InstrumentEditor editor, string handler, MouseButtons button, int x, int y)
		{
			Call(editor, handler, null, new MouseEventArgs(button, 1, x, y, 0));
		}

		static Operation* Op(int i) => Module.GetOperation(Module.g_instruments, i);

		[Fact]
		public void DroppedOperationsAreConnectedAndMovedWithTheMouse()
		{
			using (var editor = NewEditor())
			{
				Drop(editor, "Const", 10, 10);
				Drop(editor, "Sin", 10, 100);
				// Const's output is at the middle of its bottom edge (box 100 wide, two rows of 18);
				// Sin's one input at the middle of its top edge.
				Mouse(editor, "pic_MouseDown", MouseButtons.Left, 60, 46);
				Mouse(editor, "pic_MouseMove", MouseButtons.Left, 60, 70);
				// Releasing on Sin's input connects it, so Op(1)->input[0] becomes 0.
				Mouse(editor, "pic_MouseUp", MouseButtons.Left, 60, 100);
				// Sin's name row drags the box.
				Mouse(editor, "pic_MouseDown", MouseButtons.Left, 30, 105);
				// The drag moves the box by (20, 20), from (10, 100) to (30, 120).
				Mouse(editor, "pic_MouseMove", MouseButtons.Left, 50, 125);
				Mouse(editor, "pic_MouseUp", MouseButtons.Left, 50, 125);
				Assert.Equal(2, Module.g_instruments->opCount);
				Assert.Equal(new[] { 1, 10, 10, -1 }, new[] { Op(0)->type, Op(0)->x, Op(0)->y, Op(0)->input[0] });
				// A dropped Const is expected to start with param[0] at 1.
				Assert.Equal(1f, Op(0)->param[0]);
				Assert.Equal(new[] { 4, 30, 120, 0 }, new[] { Op(1)->type, Op(1)->x, Op(1)->y, Op(1)->input[0] });
				editor.Close();
			}
		}

		[Fact]
		public void DeletingAnOperationRenumbersTheConnectionsToLaterOnes()
		{
			using (var editor = NewEditor())
			{
				// Const(0) -> Sin(1); Const(2), Sin(1) -> Mul(3); Time(4) -> Mul(3).
				Drop(editor, "Const", 0, 0);
				Drop(editor, "Sin", 0, 100);
				Drop(editor, "Const", 200, 0);
				Drop(editor, "Mul", 100, 200);
				Drop(editor, "Time", 300, 100);
				// The connections are set directly rather than drawn with the mouse.
				Op(1)->input[0] = 0;
				Op(3)->input[0] = 1;
				Op(3)->input[1] = 2;
				Mouse(editor, "pic_MouseDown", MouseButtons.Right, 5, 5);
				Call(editor, "menuItemDelete_Click", null, null);
				// Deleting operation 0 shifts the later ones down by one: Sin's input to it
				// becomes -1, and Mul's inputs 1 and 2 become 0 and 1.
				Assert.Equal(4, Module.g_instruments->opCount);
				Assert.Equal(new[] { 4, -1, 1, 9, 0, 1, 3 }, new[] { Op(0)->type, Op(0)->input[0], Op(1)->type, Op(2)->type, Op(2)->input[0], Op(2)->input[1], Op(3)->type });
				// The connection from Time's output (350, 118) into Mul's second input (166, 200), pressed at its middle.
				Op(2)->input[1] = 3;
				// The middle of (350, 118) and (166, 200) is (258, 159); deleting that connection
				// clears only input[1].
				Mouse(editor, "pic_MouseDown", MouseButtons.Right, 258, 159);
				Call(editor, "menuItemDelete_Click", null, null);
				Assert.Equal(new[] { 4, 0, -1 }, new[] { Module.g_instruments->opCount, Op(2)->input[0], Op(2)->input[1] });
				editor.Close();
			}
		}
	}
}
