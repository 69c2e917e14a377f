/*
 * Edits one instrument as a graph of operation boxes on a scrollable canvas: each box shows its
 * kind and parameters, inputs sit on its top edge and its output on the bottom, and a link is
 * stored as the source operation's index in the target's input slot, with -1 meaning none. HitTest
 * turns a canvas point into a port, box, parameter row or link, and the mouse handlers use it to
 * focus, drag, link or edit. Deleting an operation renumbers every later input reference. Play
 * compiles the instrument, renders one note and plays it on a background thread.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Buzzic
{
	public partial class InstrumentEditor
	{
		// Box geometry, in canvas coordinates (the panel's plus the scroll bars' values).
		private const int BoxWidth = 100;
		private const int RowHeight = 18;
		private const int PortRadius = 4;

		// OperationEditData.type: what a point hits.
		private const int HitNone = 0;
		private const int HitBox = 1;
		private const int HitParam = 2;
		private const int HitInput = 3;
		private const int HitOutput = 4;
		private const int HitLine = 5;

		public unsafe InstrumentEditor(int insNo, string[] byteSequenceNames)
		{
			this.InitializeComponent();
			this.insNo = insNo;
			this.ins = Module.g_instruments + insNo;
			this.byteSequenceNames = byteSequenceNames;
			// -1 marks no focused operation, no focused link and no link being dragged.
			this.focusedOper = -1;
			this.focusedLine = -1;
			this.lineFromObj = -1;
			for (int i = 0; i < Module.g_byteSequencesCount; i++)
			{
				this.cmbNote.Items.Add(byteSequenceNames[i]);
				this.cmbNoteLen.Items.Add(byteSequenceNames[i]);
				this.cmbVolume.Items.Add(byteSequenceNames[i]);
			}
			this.SetComboStreamValue(this.cmbNote, this.ins->note);
			this.SetComboStreamValue(this.cmbNoteLen, this.ins->noteLen);
			this.SetComboStreamValue(this.cmbVolume, this.ins->volume);
		}

		private unsafe int IndexOf(Operation* op)
		{
			// The index is the pointer distance from operation 0, so operations must lie
			// contiguously after it.
			return (int)(op - Module.GetOperation(this.ins, 0));
		}

		private unsafe Rectangle BoxOf(Operation* op)
		{
			// One title row plus one row per parameter: two parameters give a height of 54.
			return new Rectangle(op->x, op->y, BoxWidth, RowHeight * (1 + Module.OpKindOf(op->type).Params.Length));
		}

		// Port k >= 0 is input k on the top edge; port -1 is the output on the bottom edge.
		private unsafe Point PortOf(Operation* op, int port)
		{
			Rectangle r = this.BoxOf(op);
			if (port < 0)
			{
				return new Point(r.X + BoxWidth / 2, r.Bottom);
			}
			// Inputs are spread evenly: with two, they sit 33 and 66 pixels from the left edge.
			return new Point(r.X + BoxWidth * (port + 1) / (Module.OpKindOf(op->type).Inputs + 1), r.Y);
		}

		private unsafe string ParamText(Operation* op, int i)
		{
			float v = op->param[i];
			switch (Module.OpKindOf(op->type).Kinds[i])
			{
				case 'f':
					return v.ToString();
				case 's':
					if (v < 0)
					{
						// A negative value -1-s names sequence s; a null name shows as empty.
						return this.byteSequenceNames[-1 - (int)v] ?? string.Empty;
					}
					break;
			}
			// Other kinds, and non-negative stream values, show as truncated integers.
			return ((int)v).ToString();
		}

		private static bool NearSegment(Point p, Point a, Point b)
		{
			float dx = b.X - a.X, dy = b.Y - a.Y;
			// t is p's projection onto the segment, clamped to its ends; a squared distance under
			// 16 means within 4 pixels.
			float t = Math.Max(0f, Math.Min(1f, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / (dx * dx + dy * dy)));
			float ex = a.X + t * dx - p.X, ey = a.Y + t * dy - p.Y;
			return ex * ex + ey * ey < 16f;
		}

		private unsafe OperationEditData HitTest(Point p)
		{
			OperationEditData hit = new OperationEditData();
			// Later operations are drawn on top, so they are hit first.
			for (int i = this.ins->opCount - 1; i >= 0; i--)
			{
				hit.op = Module.GetOperation(this.ins, i);
				for (hit.param = -1; hit.param < Module.OpKindOf(hit.op->type).Inputs; hit.param++)
				{
					Point port = this.PortOf(hit.op, hit.param);
					// Ports take hits within PortRadius+2, that is 6 pixels, and are tried before
					// the box so that a port on its edge wins.
					if ((port.X - p.X) * (port.X - p.X) + (port.Y - p.Y) * (port.Y - p.Y) <= (PortRadius + 2) * (PortRadius + 2))
					{
						hit.type = (hit.param < 0) ? HitOutput : HitInput;
						return hit;
					}
				}
				Rectangle r = this.BoxOf(hit.op);
				if (r.Contains(p))
				{
					// Rows below the title map to parameters: 40 pixels down gives 40/18-1 = 1,
					// the second parameter; the title row gives -1, a hit on the box itself.
					hit.param = (p.Y - r.Y) / RowHeight - 1;
					hit.type = (hit.param < 0) ? HitBox : HitParam;
					return hit;
				}
			}
			// Links are tried only after every box and port has missed, so a box covering a link
			// takes the click.
			for (int i = 0; i < this.ins->opCount; i++)
			{
				hit.op = Module.GetOperation(this.ins, i);
				for (hit.param = 0; hit.param < Module.OpKindOf(hit.op->type).Inputs; hit.param++)
				{
					int from = hit.op->input[hit.param];
					// A link runs from the source's output port to input hit.param, which the hit
					// keeps.
					if (from >= 0 && NearSegment(p, this.PortOf(Module.GetOperation(this.ins, from), -1), this.PortOf(hit.op, hit.param)))
					{
						hit.type = HitLine;
						return hit;
					}
				}
			}
			hit.op = null;
			hit.type = HitNone;
			return hit;
		}

		private Point CanvasPoint(int x, int y)
		{
			return new Point(x + this.hScrollBar1.Value, y + this.vScrollBar1.Value);
		}

		private unsafe void pic_DragDrop(object sender, DragEventArgs e)
		{
			if (this.ins->opCount >= Module.MAX_OPERATIONS)
			{
				return;
			}
			// The dropped tree node's text names the operation kind.
			OpKind kind = Module.FindOpKind(((TreeNode)e.Data.GetData(typeof(TreeNode))).Text);
			Point p = this.pic.PointToClient(new Point(e.X, e.Y));
			Operation* op = Module.GetOperation(this.ins, this.ins->opCount++);
			*op = new Operation();
			op->type = kind.Type;
			p = this.CanvasPoint(p.X, p.Y);
			op->x = p.X;
			op->y = p.Y;
			// All three input slots start unconnected.
			for (int k = 0; k < 3; k++)
			{
				op->input[k] = -1;
			}
			for (int i = 0; i < kind.Defaults.Length; i++)
			{
				op->param[i] = kind.Defaults[i];
			}
			this.RedrawWorkingArea();
		}

		private unsafe void pic_Paint(object sender, PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.TranslateTransform(-this.hScrollBar1.Value, -this.vScrollBar1.Value);
			// Links are drawn before any box so the boxes cover them.
			for (int i = 0; i < this.ins->opCount; i++)
			{
				Operation* op = Module.GetOperation(this.ins, i);
				for (int k = 0; k < Module.OpKindOf(op->type).Inputs; k++)
				{
					if (op->input[k] >= 0)
					{
						// A focused link is encoded as operation index times 3 plus input slot, as
						// pic_MouseDown sets it.
						Pen pen = (this.focusedLine == i * 3 + k) ? new Pen(Color.Red, 3f) : new Pen(Color.Black);
						g.DrawLine(pen, this.PortOf(Module.GetOperation(this.ins, op->input[k]), -1), this.PortOf(op, k));
						pen.Dispose();
					}
				}
			}
			for (int i = 0; i < this.ins->opCount; i++)
			{
				Operation* op = Module.GetOperation(this.ins, i);
				OpKind kind = Module.OpKindOf(op->type);
				Rectangle r = this.BoxOf(op);
				g.FillRectangle((i == this.focusedOper) ? Brushes.LightYellow : Brushes.Gainsboro, r);
				g.DrawRectangle((i == this.focusedOper) ? Pens.Red : Pens.Black, r);
				g.DrawString(kind.Name, this.pic.Font, Brushes.Black, r.X + 2, r.Y + 2);
				for (int k = 0; k < kind.Params.Length; k++)
				{
					g.DrawString(kind.Params[k] + ": " + this.ParamText(op, k), this.pic.Font, Brushes.Navy, r.X + 2, r.Y + 2 + RowHeight * (k + 1));
				}
				for (int k = -1; k < kind.Inputs; k++)
				{
					Point p = this.PortOf(op, k);
					Rectangle c = new Rectangle(p.X - PortRadius, p.Y - PortRadius, 2 * PortRadius, 2 * PortRadius);
					g.FillEllipse((k < 0) ? Brushes.Black : Brushes.White, c);
					g.DrawEllipse(Pens.Black, c);
				}
			}
			// While a link is being dragged, a blue line follows the mouse from its start port.
			if (this.lineFromObj >= 0)
			{
				g.DrawLine(Pens.Blue, this.lineFrom.x, this.lineFrom.y, this.lastMovePos.x, this.lastMovePos.y);
			}
		}

		private unsafe void EditParam(Operation* op, int i)
		{
			OpKind kind = Module.OpKindOf(op->type);
			using (GetValueForm form = new GetValueForm())
			{
				form.lblName.Text = kind.Params[i];
				form.dfValue.Text = this.ParamText(op, i);
				if (form.ShowDialog(this) != DialogResult.OK)
				{
					return;
				}
				// Text that is no number (nor a sequence name) leaves the parameter as it was.
				try
				{
					switch (kind.Kinds[i])
					{
						case 's':
							using (ComboBox cb = new ComboBox())
							{
								// A throwaway combo lets GetComboStreamValue turn the typed text
								// into a stream value.
								cb.Text = form.dfValue.Text;
								op->param[i] = this.GetComboStreamValue(cb);
							}
							break;
						case 'f':
							op->param[i] = Convert.ToSingle(form.dfValue.Text);
							break;
						default:
							// Whole values are clamped to the sbyte range.
							op->param[i] = Math.Max(-128, Math.Min(127, Convert.ToInt32(form.dfValue.Text)));
							break;
					}
				}
				catch (Exception)
				{
				}
			}
		}

		private unsafe void pic_MouseDown(object sender, MouseEventArgs e)
		{
			Point p = this.CanvasPoint(e.X, e.Y);
			OperationEditData hit = this.HitTest(p);
			// Clicking a link or empty canvas clears the box focus; lastMovePos is the starting
			// point for a drag.
			this.focusedOper = (hit.type == HitNone || hit.type == HitLine) ? -1 : this.IndexOf(hit.op);
			this.focusedLine = (hit.type == HitLine) ? this.IndexOf(hit.op) * 3 + hit.param : -1;
			this.lastMovePos.x = p.X;
			this.lastMovePos.y = p.Y;
			if (e.Button == MouseButtons.Left)
			{
				// A left press on a port starts a link from it; on a parameter row it opens the
				// value dialog.
				if (hit.type == HitInput || hit.type == HitOutput)
				{
					this.lineFromObj = this.focusedOper;
					this.lineFromPort = hit.param;
					Point from = this.PortOf(hit.op, hit.param);
					this.lineFrom.x = from.X;
					this.lineFrom.y = from.Y;
				}
				if (hit.type == HitParam)
				{
					this.EditParam(hit.op, hit.param);
				}
			}
			this.RedrawWorkingArea();
		}

		private unsafe void pic_MouseMove(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left || (this.focusedOper < 0 && this.lineFromObj < 0))
			{
				return;
			}
			Point p = this.CanvasPoint(e.X, e.Y);
			// With no link in progress, the focused box moves by the mouse's change since the last
			// event.
			if (this.lineFromObj < 0)
			{
				Operation* op = Module.GetOperation(this.ins, this.focusedOper);
				// Kept at 0 or more, where the scroll bars can reach the box.
				op->x = Math.Max(0, op->x + p.X - this.lastMovePos.x);
				op->y = Math.Max(0, op->y + p.Y - this.lastMovePos.y);
			}
			// While linking only this changes, so the rubber-band line follows the mouse.
			this.lastMovePos.x = p.X;
			this.lastMovePos.y = p.Y;
			this.RedrawWorkingArea();
		}

		private unsafe void pic_MouseUp(object sender, MouseEventArgs e)
		{
			if (this.lineFromObj < 0)
			{
				return;
			}
			OperationEditData hit = this.HitTest(this.CanvasPoint(e.X, e.Y));
			// Dropping on the same operation makes no link.
			if (hit.op != null && this.IndexOf(hit.op) != this.lineFromObj)
			{
				// Output onto input sets the target's input to the source; input onto output sets
				// the source's input to the target's index. Other pairs do nothing.
				if (this.lineFromPort < 0 && hit.type == HitInput)
				{
					hit.op->input[hit.param] = this.lineFromObj;
				}
				if (this.lineFromPort >= 0 && hit.type == HitOutput)
				{
					Module.GetOperation(this.ins, this.lineFromObj)->input[this.lineFromPort] = this.IndexOf(hit.op);
				}
			}
			this.lineFromObj = -1;
			this.RedrawWorkingArea();
		}

		private unsafe void menuItemDelete_Click(object sender, EventArgs e)
		{
			if (this.focusedLine >= 0)
			{
				// focusedLine / 3 is the operation and focusedLine % 3 its input slot.
				Module.GetOperation(this.ins, this.focusedLine / 3)->input[this.focusedLine % 3] = -1;
			}
			if (this.focusedOper >= 0)
			{
				this.ins->opCount--;
				// Operations after the deleted one move down a slot and inputs are renumbered:
				// deleting 2 of 5 moves 3 and 4 to 2 and 3, clears inputs that were 2 and turns a
				// 4 into 3.
				for (int i = 0; i < this.ins->opCount; i++)
				{
					Operation* op = Module.GetOperation(this.ins, i);
					if (i >= this.focusedOper)
					{
						*op = op[1];
					}
					for (int k = 0; k < 3; k++)
					{
						if (op->input[k] == this.focusedOper)
						{
							op->input[k] = -1;
						}
						else if (op->input[k] > this.focusedOper)
						{
							op->input[k]--;
						}
					}
				}
			}
			this.focusedOper = -1;
			this.focusedLine = -1;
			this.RedrawWorkingArea();
		}

		private unsafe void btnPlay_Click(object sender, EventArgs e)
		{
			if (!Form1.CompileInstrument(this.ins))
			{
				return;
			}
			this.dfStackSize.Text = this.ins->stackSize.ToString();
			// Room for the note and a few seconds of echoes after it.
			float[] buf = new float[2 * (Module.StreamValue(this.ins->noteLen, 0) * Module.g_stepLength + 4 * Module.SAMPLE_RATE)];
			int frames;
			fixed (float* b = buf)
			{
				// RenderNote returns how many frames it produced, and only those are played.
				frames = Module.RenderNote(this.ins, 0, b, buf.Length / 2);
			}
			float peak = 0f;
			short[] samples = new short[2 * frames];
			for (int i = 0; i < samples.Length; i++)
			{
				// The peak is taken before clipping, so it can exceed 1.
				peak = Math.Max(peak, Math.Abs(buf[i]));
				samples[i] = (short)(Module.CutLevel(buf[i], 1f) * 32767f);
			}
			this.dfAmplitude.Text = peak.ToString("0.###");
			// A background thread plays the note without holding up the form and does not keep the
			// process alive.
			Thread thread = new Thread(() => PlaySamples(samples));
			thread.IsBackground = true;
			thread.Start();
		}

		private static unsafe void PlaySamples(short[] samples)
		{
			void* done = Module.CreateEventA(null, 0, 0, null);
			HWAVEOUT__* hwo = Module.OpenWaveOut(done);
			// The samples stay pinned until the header is unprepared, since waveOut reads from
			// them while playing.
			fixed (short* data = samples)
			{
				wavehdr_tag hdr = new wavehdr_tag();
				hdr.lpData = (sbyte*)data;
				hdr.dwBufferLength = (uint)(samples.Length * 2);
				Module.waveOutPrepareHeader(hwo, &hdr, (uint)sizeof(wavehdr_tag));
				Module.waveOutWrite(hwo, &hdr, (uint)sizeof(wavehdr_tag));
				while ((hdr.dwFlags & Module.WHDR_DONE) == 0)
				{
					Module.WaitForSingleObject(done, 0xFFFFFFFF);
				}
				Module.waveOutUnprepareHeader(hwo, &hdr, (uint)sizeof(wavehdr_tag));
			}
			Module.waveOutClose(hwo);
			Module.CloseHandle(done);
		}
	}
}
