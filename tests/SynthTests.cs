/*
 * Builds small operation graphs on the first instrument of the shared Module state, compiles them
 * and renders one note into an interleaved stereo buffer. The tests then check sample values,
 * rendered lengths and compile error messages. The constructor resets the instrument and step
 * length before each test, Op appends nodes, and Render compiles and renders in one call.
 */
using System;
using System.Linq;
using Xunit;

namespace Buzzic.Tests
{
	[Collection("song")]
	public unsafe class SynthTests
	{
		const int Step = 1000;
		Instrument* ins;

		public SynthTests()
		{
			// With 1000-frame steps and four steps per note, a default render lasts 4000 frames.
			Module.g_stepLength = Step;
			Module.g_instrumentCount = 1;
			Module.g_byteSequencesCount = Module.g_bytePatternsCount = 0;
			ins = Module.g_instruments;
			// Zeroing the whole struct clears every operation and field left by an earlier test.
			byte* b = (byte*)ins;
			for (int i = 0; i < sizeof(Instrument); i++)
				b[i] = 0;
			ins->note = 45;
			ins->noteLen = 4;
			ins->volume = 100;
		}

		// Adds an operation of the tree node's kind with the given parameters and inputs.
		int Op(string kind, float[] param, params int[] inputs)
		{
			// The new node takes index opCount. Arguments are evaluated first, so nested calls
			// give inputs lower indices than their consumer, and the outermost call becomes the
			// last node. Unused input slots get -1.
			Operation* op = Module.GetOperation(ins, ins->opCount);
			op->type = Module.FindOpKind(kind).Type;
			for (int i = 0; i < 3; i++)
				op->input[i] = i < inputs.Length ? inputs[i] : -1;
			for (int i = 0; param != null && i < param.Length; i++)
				op->param[i] = param[i];
			return ins->opCount++;
		}

		float[] Render(int frames, int step = 0)
		{
			Assert.Null(Module.CompileInstrument(ins));
			float[] buf = new float[frames * 2];
			fixed (float* p = buf)
				Assert.Equal(Math.Min(frames, ins->noteLen * Module.g_stepLength), Math.Min(frames, Module.RenderNote(ins, step, p, frames)));
			return buf;
		}

		static float Channel(float[] buf, int i, int ch) { return buf[i * 2 + ch]; }

		[Fact]
		public void NoteRendersA440ToneShapedByAdsr()
		{
			Module.g_stepLength = 11025;
			// Note becomes op 0, Sin op 1 and ADSR op 2; four steps of 11025 frames make the note
			// one second long.
			Op("ADSR", new float[] { 10, 20, 70, 20 }, Op("Sin", null, Op("Note", new float[] { 0 })));
			float[] buf = Render(44100);
			int crossings = 0;
			for (int i = 1; i < 44100; i++)
				if (Math.Sign(Channel(buf, i, 0)) != Math.Sign(Channel(buf, i - 1, 0)))
					crossings++;
			// A 440 Hz tone crosses zero about 880 times in one second.
			Assert.InRange(crossings, 878, 882);
			Func<int, int, float> peak = (a, n) => Enumerable.Range(a, n).Max(i => Math.Abs(Channel(buf, i, 1)));
			Assert.InRange(peak(4000, 410), 0.9f, 1f);
			Assert.InRange(peak(20000, 2000), 0.69f, 0.71f);
			Assert.InRange(peak(43500, 500), 0f, 0.05f);
			Assert.Equal(1, ins->stackSize);
		}

		[Fact]
		public void CompileErrorsNameTheirReason()
		{
			Op("Compress", new float[] { 50, 50 }, Op("Const", new float[] { 1 }));
			Assert.Contains("threshold and limit must differ", Module.CompileInstrument(ins) ?? "null");
			Module.GetOperation(ins, 1)->param[1] = 80;
			Assert.Null(Module.CompileInstrument(ins));

			// Mul gets only its first input, so compiling fails until its second slot is pointed
			// at op 0.
			Op("Mul", null, 1);
			Assert.Contains("input 2 of Mul is not connected", Module.CompileInstrument(ins) ?? "null");
			Module.GetOperation(ins, 2)->input[1] = 0;
			Assert.Null(Module.CompileInstrument(ins));
			Assert.Equal(2, ins->stackSize);
			Op("Time", null);
			Assert.Contains("more than one root", Module.CompileInstrument(ins) ?? "null");
			// Dropping Time and turning op 0 into a Sin that reads op 1, the Compress that reads
			// op 0, forms a two-node cycle.
			ins->opCount = 3;
			Module.GetOperation(ins, 0)->type = Module.FindOpKind("Sin").Type;
			Module.GetOperation(ins, 0)->input[0] = 1;
			Assert.Contains("loop", Module.CompileInstrument(ins) ?? "null");
			Assert.Equal(0, ins->programLen);
			// A loop apart from the root is found too.
			Module.GetOperation(ins, 0)->type = Module.FindOpKind("Const").Type;
			// Op 3 reads itself, a cycle not reachable from the Mul root.
			Op("Sin", null, 3);
			Assert.Contains("loop", Module.CompileInstrument(ins) ?? "null");
		}

		[Fact]
		public void OperatorsComputeTheirValues()
		{
			// Saw of 1 Hz (angular 2 pi) rises from -1 through 0 at half a second.
			int saw = Op("Saw", null, Op("Const", new float[] { (float)(2 * Math.PI) }));
			float[] buf = Render(4000);
			Assert.Equal(-1f, Channel(buf, 0, 0), 3);
			// After 1000 frames the 1 Hz saw has climbed 2 * 1000 / 44100 from -1.
			Assert.Equal(2f * 1000 / 44100 - 1, Channel(buf, 1000, 1), 3);

			// Exp halves the value where rate times seconds is 1.
			ins->opCount = 0;
			Op("Exp", null, Op("Const", new float[] { 44.1f }));
			// 1000 frames is 1000 / 44100 s, and 44.1 times that is 1.
			Assert.Equal(0.5f, Channel(Render(4000), 1000, 0), 3);

			// Pan sends a quarter position as sqrt(3/4) left and sqrt(1/4) right.
			ins->opCount = 0;
			Op("Pan", null, Op("Const", new float[] { 1 }), Op("Const", new float[] { 0.25f }));
			buf = Render(4000);
			Assert.Equal(Math.Sqrt(0.75), Channel(buf, 10, 0), 4);
			Assert.Equal(0.5, Channel(buf, 10, 1), 4);

			// Echo adds two copies, one and two steps later, at 50% and 25%, past the note's end.
			ins->opCount = 0;
			ins->noteLen = 1;
			ins->volume = 50;
			Op("Echo", new float[] { 1, 50, 2 }, Op("Const", new float[] { 1 }));
			Assert.Null(Module.CompileInstrument(ins));
			buf = new float[8000];
			fixed (float* p = buf)
				Assert.Equal(3 * Step, Module.RenderNote(ins, 0, p, 4000));
			// Volume 50 halves the constant, and each echo halves it again; step 3 lies past the
			// last echo.
			Assert.Equal(new[] { 0.5f, 0.25f, 0.125f, 0f }, new[] { 0, 1, 2, 3 }.Select(s => Channel(buf, s * Step + 5, 1)).ToArray());

			// Compress keeps values under the threshold and bends those over it toward the limit.
			ins->opCount = 0;
			ins->volume = 100;
			Op("Compress", new float[] { 50, 100 }, Op("Const", new float[] { -1.5f }));
			Assert.Equal(-(0.5f + 0.5f * 1 / 1.5f), Render(10)[0], 4);
			// Op 0 is the Const, so this sets the input to 0.3, under the threshold, and index 1
			// reads it unchanged on the right channel.
			Module.GetOperation(ins, 0)->param[0] = 0.3f;
			Assert.Equal(0.3f, Render(10)[1], 4);

			// Each channel's filter state is its own: both channels give the same samples.
			ins->opCount = 0;
			Op("Highpass", null, Op("Noise", null), Op("Const", new float[] { 0.3f }), Op("Const", new float[] { 0.5f }));
			buf = Render(1000);
			Assert.Equal(Enumerable.Range(0, 1000).Select(i => Channel(buf, i, 0)), Enumerable.Range(0, 1000).Select(i => Channel(buf, i, 1)));
			// Differing from the raw noise at frame 500 shows the filter changed the signal.
			Assert.NotEqual(Module.Noise1(500), Channel(buf, 500, 0));
		}

		[Fact]
		public void SequenceReadsThePatternValueAtTheNotesStep()
		{
			Module.g_byteSequencesCount = Module.g_bytePatternsCount = 2;
			Module.g_byteSequences[1][2] = 2;
			Module.g_bytePatterns[1][5] = 30;
			Op("Sequence", new float[] { -2 });
			// Step 2 * 16 + 5 addresses position 2 and step 5, where the written 30 reads back as
			// 0.3; step 4 there holds 0.
			Assert.Equal(0.3f, Render(10, 2 * 16 + 5)[0], 5);
			Assert.Equal(0f, Render(10, 2 * 16 + 4)[0]);
			ins->note = -2;
			// With note -2 the render returns 0 frames even given a null buffer.
			Assert.Equal(0, Module.RenderNote(ins, 0, null, 0));
			// Restores the shared arrays that other tests in the collection read.
			Module.g_byteSequences[1][2] = 0;
			Module.g_bytePatterns[1][5] = 0;
		}
	}
}
