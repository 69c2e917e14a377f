/*
 * Describes the available operation kinds, compiles an instrument's graph of operations into a
 * byte program, and interprets that program sample by sample to render a note. CompileInstrument
 * finds the single root, and CompileNode recurses into each operation's inputs before emitting the
 * operation itself, so the program is in postfix order. RenderNote then runs the program once per
 * frame and channel on a small float stack, ending with the root's value on top. The two steps
 * share only the instrument's program, programLen and stackSize.
 */
using System;

/// <summary>
/// One row of the operation table: the tree node's name, the opcode (Operation.type), how many
/// inputs it takes, and its parameters with their kinds ('s' stream, 'f' float, 'b' byte) and
/// defaults.
/// </summary>
public class OpKind {
	public string Name;
	public int Type;
	public int Inputs;
	public string[] Params;
	/// <summary>
	/// One kind character and one default per entry of Params, matched by index.
	/// </summary>
	public string Kinds;
	public float[] Defaults;

	public OpKind(string name, int type, int inputs, string[] parameters, string kinds, params float[] defaults) {
		Name = name;
		Type = type;
		Inputs = inputs;
		Params = parameters;
		Kinds = kinds;
		Defaults = defaults;
	}
}

internal partial class Module {
	/// <summary>
	/// Type is the opcode RenderNote switches on. OpKindOf returns null for a type not listed here,
	/// and the compile methods read Inputs without a check, so every operation's type must appear
	/// in this table.
	/// </summary>
	public static readonly OpKind[] OpKinds = {
		new OpKind("Sequence", 0, 0, new[] { "Value" }, "s", 0),
		new OpKind("Const", 1, 0, new[] { "Value" }, "f", 1),
		new OpKind("Note", 2, 0, new[] { "Offset" }, "b", 0),
		new OpKind("Time", 3, 0, new string[0], ""),
		new OpKind("Current", 17, 0, new string[0], ""),
		new OpKind("Sin", 4, 1, new string[0], ""),
		new OpKind("Saw", 5, 1, new string[0], ""),
		new OpKind("Noise", 6, 0, new string[0], ""),
		new OpKind("Exp", 7, 1, new string[0], ""),
		new OpKind("SinG", 18, 1, new string[0], ""),
		new OpKind("SawG", 19, 1, new string[0], ""),
		new OpKind("Add", 10, 2, new string[0], ""),
		new OpKind("Mul", 9, 2, new string[0], ""),
		new OpKind("Lowpass", 12, 3, new string[0], ""),
		new OpKind("Highpass", 13, 3, new string[0], ""),
		new OpKind("ADSR", 11, 1, new[] { "Attack", "Decay", "Sustain", "Release" }, "bbbb", 10, 20, 70, 20),
		new OpKind("Pan", 15, 2, new string[0], ""),
		new OpKind("Echo", 16, 1, new[] { "Delay", "Feedback", "Repeats" }, "bbb", 2, 50, 3),
		new OpKind("Compress", 8, 1, new[] { "Threshold", "Limit" }, "bb", 50, 100),
	};

	public static OpKind FindOpKind(string name) {
		return Array.Find(OpKinds, k => k.Name == name);
	}

	public static OpKind OpKindOf(int type) {
		return Array.Find(OpKinds, k => k.Type == type);
	}

	public static float my_fabs(float x) {
		return fabsf(x);
	}

	public static float my_sin(float x) {
		return sinf(x);
	}

	public static float pow2(float x) {
		return powf(2f, x);
	}

	public static float my_sqrt(float x) {
		return sqrtf(x);
	}

	/// <summary>
	/// Compiles the instrument's graph into its program, from the root's inputs up, and sets its
	/// stack size. Returns null, or the reason it failed.
	/// </summary>
	public static unsafe string CompileInstrument(Instrument* ins) {
		// Reset first, so an empty or failed compile leaves programLen 0, which RenderNote treats
		// as silent.
		ins->programLen = 0;
		ins->stackSize = 0;
		int root = -1, roots = 0;
		// An operation is a root when none of the operations uses it as one of its inputs. For
		// example, with Const at 0 and Sin at 1 whose input[0] is 0, only operation 1 feeds
		// nothing, so it is the root.
		for (int i = 0; i < ins->opCount; i++) {
			bool feeds = false;
			for (int j = 0; j < ins->opCount; j++) {
				Operation* op = GetOperation(ins, j);
				for (int k = 0; k < OpKindOf(op->type).Inputs; k++) {
					feeds |= op->input[k] == i;
				}
			}
			if (!feeds) {
				roots++;
				root = i;
			}
		}
		// With no operations, roots stays 0, so this check must come before the roots test, or an
		// empty instrument would be reported as a loop.
		if (ins->opCount == 0) {
			return null;
		}
		if (roots != 1) {
			return roots == 0 ? "no root operation: every output is connected, so there is a loop" : "more than one root operation (an output left unconnected)";
		}
		int maxDepth = 0;
		// 1 while an operation's inputs are being compiled, 2 once it is; one never reached
		// feeds only operations that feed it back, a loop apart from the root.
		int[] state = new int[ins->opCount];
		string error = CompileNode(ins, root, state, 0, ref maxDepth);
		// Any operation still in state 0 was never reached from the root.
		if (error == null && Array.IndexOf(state, 0) >= 0) {
			error = "the operations form a loop";
		}
		if (error == null && maxDepth > MAX_STACK) {
			error = "the stack is deeper than " + MAX_STACK;
		}
		if (error != null) {
			ins->programLen = 0;
		}
		// Set even on failure.
		ins->stackSize = maxDepth;
		return error;
	}

	/// <summary>
	/// depth is the number of values already on the stack below this node's result. Input k is
	/// compiled at depth + k because the results of inputs 0..k-1 sit beneath it. For example, Add
	/// at depth 0 needs 2 slots.
	/// </summary>
	static unsafe string CompileNode(Instrument* ins, int index, int[] state, int depth, ref int maxDepth) {
		// State 1 means the node is on the current recursion path. A node in state 2 that is used
		// again is emitted again, once per use.
		if (state[index] == 1) {
			return "the operations form a loop";
		}
		state[index] = 1;
		Operation* op = GetOperation(ins, index);
		OpKind kind = OpKindOf(op->type);
		for (int k = 0; k < kind.Inputs; k++) {
			int from = op->input[k];
			if (from < 0 || from >= ins->opCount) {
				return "input " + (k + 1) + " of " + kind.Name + " is not connected";
			}
			string error = CompileNode(ins, from, state, depth + k, ref maxDepth);
			if (error != null) {
				return error;
			}
		}
		// Five bytes is the longest instruction RenderNote decodes: an opcode plus a float (Const)
		// or four bytes (ADSR).
		if (ins->programLen + 5 > MAX_PROGRAM) {
			return "the program is longer than " + MAX_PROGRAM + " bytes";
		}
		int count;
		CompileOperation(op, ins->program + ins->programLen, &count);
		// A negative count means the parameters were rejected; type 8 is Compress.
		if (count < 0) {
			return kind.Name + ": " + (op->type == 8 ? "threshold and limit must differ" : "its parameters are invalid");
		}
		ins->programLen += count;
		maxDepth = Math.Max(maxDepth, depth + Math.Max(1, kind.Inputs));
		state[index] = 2;
		return null;
	}

	/// <summary>
	/// Renders the note that the instrument starts at song step p into buf (stereo, interleaved,
	/// frame 0 at the note's start), adding to what is there. Returns the frames written, the
	/// note's and its echoes', at most bufFrames.
	/// </summary>
	public static unsafe int RenderNote(Instrument* ins, int p, float* buf, int bufFrames) {
		sbyte note = StreamValue(ins->note, p);
		if (note == 0 || ins->programLen <= 0) {
			return 0;
		}
		// A note length is given in steps. At 120 BPM g_stepLength is 5512, so a noteLen of 2
		// gives 11024 frames.
		int frames = Math.Min(StreamValue(ins->noteLen, p) * g_stepLength, bufFrames);
		float loud = StreamValue(ins->volume, p) / 100f;
		int len = ins->programLen, written = frames;
		sbyte* prog = ins->program;
		// Each filter instruction, keyed by its program offset, keeps two floats per channel
		// across frames. The array is new for each note, so filter memory starts at zero.
		float[] filters = new float[len * 4];
		float* s = stackalloc float[MAX_STACK + 1];
		for (int i = 0; i < frames; i++) {
			// t counts seconds from the note's start, and tg counts from the song's start for SinG
			// and SawG. x runs from 0 toward 1 over the note.
			float t = i / (float)SAMPLE_RATE;
			float tg = ((float)p * g_stepLength + i) / SAMPLE_RATE;
			float x = i / (float)frames;
			for (int ch = 0; ch < 2; ch++) {
				int sp = 0;
				for (int pc = 0; pc < len;) {
					int at = pc;
					switch (prog[pc++]) {
					// Stream values are percentages, so 50 pushes 0.5.
					case 0: s[sp++] = StreamValue(prog[pc++], p) * 0.01f; break;
					case 1: s[sp++] = *(float*)(prog + pc); pc += 4; break;
					case 2: s[sp++] = NoteToFrequency((sbyte)(note + prog[pc++])); break;
					case 3: s[sp++] = x; break;
					// Reads what earlier notes and echoes have already mixed into this frame.
					case 17: s[sp++] = buf[i * 2 + ch]; break;
					case 4: s[sp - 1] = my_sin(s[sp - 1] * t); break;
					case 18: s[sp - 1] = my_sin(s[sp - 1] * tg); break;
					case 5: s[sp - 1] = 2 * Sawtooth(s[sp - 1] * t) - 1; break;
					case 19: s[sp - 1] = 2 * Sawtooth(s[sp - 1] * tg) - 1; break;
					case 6: s[sp++] = Noise1(i); break;
					case 7: s[sp - 1] = pow2(-s[sp - 1] * t); break;
					case 9: sp--; s[sp - 1] *= s[sp]; break;
					case 10: sp--; s[sp - 1] += s[sp]; break;
					case 12:
					case 13:
						// Pops two inputs and replaces the first with the result. Highpass is the
						// input minus the low-pass output.
						sp -= 2;
						fixed (float* state = &filters[at * 4 + ch * 2]) {
							float low = LowPassResonantFilter(s[sp - 1], s[sp], s[sp + 1], state);
							s[sp - 1] = prog[at] == 12 ? low : s[sp - 1] - low;
						}
						break;
					// Parameters are percentages of the note. With the defaults 10, 20, 70, 20,
					// the level rises until x = 0.1, falls to 0.7 by 0.3, holds until 0.8, then
					// fades to 0.
					case 11: s[sp - 1] *= Adsr(x, prog[pc] / 100f, prog[pc + 1] / 100f, prog[pc + 2] / 100f, prog[pc + 3] / 100f); pc += 4; break;
					// Equal-power pan: at 0.5 both channels get about 0.707.
					case 15: sp--; s[sp - 1] *= my_sqrt(ch == 0 ? 1 - s[sp] : s[sp]); break;
					// Adds copies of the top value directly into buf, leaving the stack unchanged.
					// With Delay 2, Feedback 50 and Repeats 3, copies land 2, 4 and 6 steps later
					// at 0.5, 0.25 and 0.125.
					case 16:
						for (int k = 1; k <= prog[pc + 2]; k++) {
							int j = i + k * prog[pc] * g_stepLength;
							if (j >= 0 && j < bufFrames) {
								buf[j * 2 + ch] += s[sp - 1] * (float)Math.Pow(prog[pc + 1] / 100f, k) * loud;
								written = Math.Max(written, j + 1);
							}
						}
						pc += 3;
						break;
					case 8: s[sp - 1] = Compress(s[sp - 1], prog[pc] / 100f, prog[pc + 1] / 100f); pc += 2; break;
					}
				}
				// Adds to buf rather than overwriting it, so notes mix.
				buf[i * 2 + ch] += s[sp - 1] * loud;
			}
		}
		return written;
	}

	/// <summary>
	/// Opens the sound device for 16-bit stereo at SAMPLE_RATE; as each buffer is done the device
	/// calls waveOutProc, which sets the event ev.
	/// </summary>
	public static unsafe HWAVEOUT__* OpenWaveOut(void* ev) {
		tWAVEFORMATEX format = new tWAVEFORMATEX();
		format.wFormatTag = 1;
		format.nChannels = 2;
		format.nSamplesPerSec = SAMPLE_RATE;
		format.wBitsPerSample = 16;
		// 2 channels × 2 bytes per frame.
		format.nBlockAlign = 4;
		format.nAvgBytesPerSec = SAMPLE_RATE * 4;
		HWAVEOUT__* hwo;
		// WAVE_MAPPER, CALLBACK_FUNCTION.
		waveOutOpen(&hwo, 0xFFFFFFFF, &format, 0, (uint)ev, 0x30000);
		return hwo;
	}

	/// <summary>
	/// A zero a, d or r only skips its branch, since x stays below 1. With a = 0.1, d = 0.2 and s =
	/// 0.7, x = 0.2 gives 1 - 0.3 × 0.1 / 0.2 = 0.85.
	/// </summary>
	public static float Adsr(float x, float a, float d, float s, float r) {
		if (x < a) {
			return x / a;
		}
		if (x < a + d) {
			return 1 - (1 - s) * (x - a) / d;
		}
		return x < 1 - r ? s : s * (1 - x) / r;
	}

	/// <summary>
	/// The excess over t approaches l but never reaches it, and the sign is kept. With t = 0.5, l =
	/// 1 and v = 0.9, o is 0.4 and the result is 0.5 + 0.5 × 0.4 / 0.9 ≈ 0.722.
	/// </summary>
	public static float Compress(float v, float t, float l) {
		float o = my_fabs(v) - t;
		if (o <= 0) {
			return v;
		}
		float m = t + (l - t) * o / (o + (l - t));
		return v < 0 ? -m : m;
	}
}
