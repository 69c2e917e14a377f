/*
 * Gathers native C runtime and Win32 entry points alongside managed helpers for a synthesizer
 * program. CompileOperation reads an operation record's type and passes the record to one Compile
 * method. That method writes an opcode byte equal to the type into the stack buffer, then any
 * operand bytes, and stores the byte total in count. Other helpers reverse bits, map indexes to
 * frequencies, clamp values, produce noise and sawtooth values, run a two-stage resonant low-pass
 * filter over caller-held state, map note numbers to frequencies and wrap float math. WinMain sets
 * the thread culture and runs Form1.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal partial class Module {

	/// <summary>
	/// Each extern below has no managed body. MethodImplOptions.Unmanaged binds it to native code,
	/// PreserveSig returns the raw native result, and SuppressUnmanagedCodeSecurity skips the
	/// security stack walk on each call.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void exit(int p0);
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern int _finite(double p0);
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe void LeaveCriticalSection(_RTL_CRITICAL_SECTION* p0);
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe void EnterCriticalSection(_RTL_CRITICAL_SECTION* p0);
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe int DeleteObject(void* p0);
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe int ScreenToClient(HWND__* p0, tagPOINT* p1);
	/// <summary>
	/// The @ prefix lets the C# keyword new serve as the method name.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* @new(uint p0);
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe void delete(void* p0);
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe int ReleaseDC(HWND__* p0, HDC__* p1);
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe int LineTo(HDC__* p0, int p1, int p2);
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe int MoveToEx(HDC__* p0, int p1, int p2, tagPOINT* p3);
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe HDC__* GetDC(HWND__* p0);
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe int MessageBoxA(HWND__* p0, sbyte* p1, sbyte* p2, uint p3);
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe void DeleteCriticalSection(_RTL_CRITICAL_SECTION* p0);
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* memmove(void* p0, void* p1, uint p2);
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe int fclose(_iobuf* p0);
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint fwrite(void* p0, uint p1, uint p2, _iobuf* p3);
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe _iobuf* fopen(sbyte* p0, sbyte* p1);
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint fread(void* p0, uint p1, uint p2, _iobuf* p3);
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe int Ellipse(HDC__* p0, int p1, int p2, int p3, int p4);
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe int TextOutA(HDC__* p0, int p1, int p2, sbyte* p3, int p4);
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint strlen(sbyte* p0);
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint SetBkColor(HDC__* p0, uint p1);
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint SetTextAlign(HDC__* p0, uint p1);
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe int Rectangle(HDC__* p0, int p1, int p2, int p3, int p4);
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* SelectObject(HDC__* p0, void* p1);
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe HBRUSH__* CreateSolidBrush(uint p0);
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe HFONT__* CreateFontA(int p0, int p1, int p2, int p3, int p4, uint p5, uint p6, uint p7, uint p8, uint p9, uint p10, uint p11, uint p12, sbyte* p13);
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe HPEN__* CreatePen(int p0, int p1, uint p2);
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe int OffsetRect(tagRECT* p0, int p1, int p2);
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe int PtInRect(tagRECT* p0, tagPOINT p1);
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe int fseek(_iobuf* p0, int p1, int p2);
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void Sleep(uint p0);
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* GetCurrentThread();
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe int SetThreadPriority(void* p0, int p1);
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe void InitializeCriticalSection(_RTL_CRITICAL_SECTION* p0);
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern uint _WinMainCRTStartup();

	/// <summary>
	/// x - 1 &amp; x clears the lowest set bit, so it is zero only when exactly one bit is set; the
	/// x &gt;= 2 test also rules out 0 and 1. For 8, 7 &amp; 8 is 0 and the result is 1; for 6, 5
	/// &amp; 6 is 4 and the result is 0.
	/// </summary>
	public static int IsPowerOfTwo(uint x) {
		return (((x >= 2u) && ((x - 1u & x) == 0u)) ? 1 : 0);
	}

	/// <summary>
	/// Moves the low NumBits bits of index into result in reverse order and drops any higher bits.
	/// With NumBits 3, index 6 (binary 110) gives 3 (011) and index 1 gives 4; NumBits 0 gives 0.
	/// </summary>
	public static uint ReverseBits(uint index, uint NumBits) {
		uint result = 0u;
		for (uint i = 0u; i < NumBits; i++) {
			result = result << 1 | index & 1u;
			index >>= 1;
		}
		return result;
	}

	/// <summary>
	/// Gives the frequency as a fraction of the sample rate: indexes up to half of NumSamples are
	/// positive and the rest wrap to negative. With NumSamples 8, index 2 gives 0.25, index 4 gives
	/// 0.5, index 6 gives -0.25, and index 8 or above gives 0.
	/// </summary>
	public static double Index_to_frequency(uint NumSamples, uint Index) {
		if (Index >= NumSamples) {
			return 0.0;
		}
		if (Index <= NumSamples >> 1) {
			return (double)Index / NumSamples;
		}
		return -((double)(NumSamples - Index) / NumSamples);
	}

	/// <summary>
	/// Every opcode written equals the operation's type. Type 14 and types above 19 match no case,
	/// so nothing is written and *count keeps the caller's value. stack needs room for up to five
	/// bytes, the size written for PushConst and Adsr.
	/// </summary>
	public static unsafe void CompileOperation(Operation* op, sbyte* stack, int* count) {
		switch (op->type) {
		case 0: CompilePushStream((PushStreamOperation*)op, stack, count); break;
		case 1: CompilePushConst((PushConstOperation*)op, stack, count); break;
		case 2: CompilePushNote((PushNoteOperation*)op, stack, count); break;
		case 3: CompilePushTime((PushTimeOperation*)op, stack, count); break;
		case 4: CompileOscSin((OscSinOperation*)op, stack, count); break;
		case 5: CompileOscSaw((OscSawOperation*)op, stack, count); break;
		case 6: CompileOscNoise((OscNoiseOperation*)op, stack, count); break;
		case 7: CompileOscExp((OscExpOperation*)op, stack, count); break;
		case 8: CompileCompress((CompressOperation*)op, stack, count); break;
		case 9: CompileMul((MulOperation*)op, stack, count); break;
		case 10: CompileAdd((AddOperation*)op, stack, count); break;
		case 11: CompileAdsr((AdsrOperation*)op, stack, count); break;
		case 12:
		case 13: CompileFilter((FilterOperation*)op, stack, count); break;
		case 15: CompilePan((PanOperation*)op, stack, count); break;
		case 16: CompileEcho((EchoOperation*)op, stack, count); break;
		case 17: CompilePushCurrent((PushCurrentOperation*)op, stack, count); break;
		case 18: CompileOscSinG((OscSinGOperation*)op, stack, count); break;
		case 19: CompileOscSawG((OscSawGOperation*)op, stack, count); break;
		}
	}

	/// <summary>
	/// Emits five bytes: opcode 1, then the constant's four bytes in memory order.
	/// </summary>
	public static unsafe void CompilePushConst(PushConstOperation* op, sbyte* stack, int* count) {
		*count = 5;
		*stack = 1;
		// The four raw bytes of the first parameter are copied unchanged, so the constant keeps
		// full precision, unlike the truncated operands elsewhere.
		stack[1] = ((sbyte*)op->op.param)[0];
		stack[2] = ((sbyte*)op->op.param)[1];
		stack[3] = ((sbyte*)op->op.param)[2];
		stack[4] = ((sbyte*)op->op.param)[3];
	}

	/// <summary>
	/// Emits opcode 0 and one operand. The float is truncated toward zero and then kept to its low
	/// eight bits, so 3.7 becomes 3 and, in an unchecked build, 200 becomes -56; every one-byte
	/// operand below uses the same conversion.
	/// </summary>
	public static unsafe void CompilePushStream(PushStreamOperation* op, sbyte* stack, int* count) {
		*count = 2;
		*stack = 0;
		stack[1] = (sbyte)(int)op->op.param[0];
	}

	/// <summary>
	/// Uses the same two-byte layout as CompilePushStream, with opcode 2 and the note number as the
	/// operand.
	/// </summary>
	public static unsafe void CompilePushNote(PushNoteOperation* op, sbyte* stack, int* count) {
		*count = 2;
		*stack = 2;
		stack[1] = (sbyte)(int)op->op.param[0];
	}

	/// <summary>
	/// Like the other one-byte compilers below, this writes only the opcode, so none of the
	/// operation's parameters reach the stream.
	/// </summary>
	public static unsafe void CompilePushTime(PushTimeOperation* op, sbyte* stack, int* count) {
		*count = 1;
		*stack = 3;
	}

	public static unsafe void CompilePushCurrent(PushCurrentOperation* op, sbyte* stack, int* count) {
		*count = 1;
		*stack = 17;
	}

	public static unsafe void CompileOscSin(OscSinOperation* op, sbyte* stack, int* count) {
		*count = 1;
		*stack = 4;
	}

	public static unsafe void CompileOscSinG(OscSinGOperation* op, sbyte* stack, int* count) {
		*count = 1;
		*stack = 18;
	}

	public static unsafe void CompileOscSaw(OscSawOperation* op, sbyte* stack, int* count) {
		*count = 1;
		*stack = 5;
	}

	public static unsafe void CompileOscSawG(OscSawGOperation* op, sbyte* stack, int* count) {
		*count = 1;
		*stack = 19;
	}

	public static unsafe void CompileOscNoise(OscNoiseOperation* op, sbyte* stack, int* count) {
		*count = 1;
		*stack = 6;
	}

	public static unsafe void CompileOscExp(OscExpOperation* op, sbyte* stack, int* count) {
		*count = 1;
		*stack = 7;
	}

	public static unsafe void CompileAdd(AddOperation* op, sbyte* stack, int* count) {
		*count = 1;
		*stack = 10;
	}

	public static unsafe void CompileMul(MulOperation* op, sbyte* stack, int* count) {
		*count = 1;
		*stack = 9;
	}

	/// <summary>
	/// The opcode is not fixed here but is the operation's own type.
	/// </summary>
	public static unsafe void CompileFilter(FilterOperation* op, sbyte* stack, int* count) {
		*count = 1;
		*stack = (sbyte)op->op.type;
	}

	/// <summary>
	/// Emits five bytes: opcode 11, then one byte for each of the four parameters in parameter
	/// order.
	/// </summary>
	public static unsafe void CompileAdsr(AdsrOperation* op, sbyte* stack, int* count) {
		*count = 5;
		*stack = 11;
		// The four float parameters are each truncated to one signed byte.
		stack[1] = (sbyte)(int)op->op.param[0];
		stack[2] = (sbyte)(int)op->op.param[1];
		stack[3] = (sbyte)(int)op->op.param[2];
		stack[4] = (sbyte)(int)op->op.param[3];
	}

	public static unsafe void CompilePan(PanOperation* op, sbyte* stack, int* count) {
		*count = 1;
		*stack = 15;
	}

	/// <summary>
	/// Emits four bytes: opcode 16, then the first three parameters, each truncated to a signed
	/// byte.
	/// </summary>
	public static unsafe void CompileEcho(EchoOperation* op, sbyte* stack, int* count) {
		*count = 4;
		*stack = 16;
		stack[1] = (sbyte)(int)op->op.param[0];
		stack[2] = (sbyte)(int)op->op.param[1];
		stack[3] = (sbyte)(int)op->op.param[2];
	}

	/// <summary>
	/// Emits three bytes: opcode 8 and two operands.
	/// </summary>
	public static unsafe void CompileCompress(CompressOperation* op, sbyte* stack, int* count) {
		*count = 3;
		*stack = 8;
		stack[1] = (sbyte)(int)op->op.param[0];
		stack[2] = (sbyte)(int)op->op.param[1];
		// The comparison uses the truncated bytes, so parameters 2.9 and 2.1 both become 2 and
		// count is set to -1 instead of 3, while the three bytes stay written.
		if (stack[1] == stack[2]) {
			*count = -1;
		}
	}

	public static void _check_commonlanguageruntime_version() { }
	/// <summary>
	/// Both thread cultures are switched to the invariant culture first, so number formatting and
	/// parsing on this thread do not depend on the user's regional settings, such as the decimal
	/// separator.
	/// </summary>
	public static unsafe int WinMain(HINSTANCE__* hInstance, HINSTANCE__* hPrevInstance, sbyte* lpCmdLine, int nCmdShow) {
		System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;
		System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
		// Windows Forms needs a single-threaded apartment. [STAThread] on Main already sets it, and
		// a started thread may not be set again.
		if (System.Threading.Thread.CurrentThread.ApartmentState != System.Threading.ApartmentState.STA) System.Threading.Thread.CurrentThread.ApartmentState = System.Threading.ApartmentState.STA;
		// Run blocks while the main form's message loop runs, so 0 is returned only after that
		// form closes.
		System.Windows.Forms.Application.Run(new Buzzic.Form1());
		return 0;
	}

	public static float fabs(float _X) {
		return Math.Abs(_X);
	}

	public static float fabsf(float _X) {
		return Math.Abs(_X);
	}

	/// <summary>
	/// Math.Abs throws OverflowException for int.MinValue, because its positive value does not fit
	/// in an int.
	/// </summary>
	public static int abs(int _X) {
		return Math.Abs(_X);
	}

	/// <summary>
	/// The root is computed in double and narrowed to float; a negative input gives NaN.
	/// </summary>
	public static float sqrtf(float _X) {
		return (float)Math.Sqrt(_X);
	}

	public static float cosf(float _X) {
		return (float)Math.Cos(_X);
	}

	public static float sinf(float _X) {
		return (float)Math.Sin(_X);
	}

	/// <summary>
	/// Clamps x to the range -lvl to lvl. With lvl 0.5, 0.8 gives 0.5, -0.9 gives -0.5 and 0.2 is
	/// unchanged; a NaN x fails both tests and is returned as it is.
	/// </summary>
	public static float CutLevel(float x, float lvl) {
		if (x > lvl) {
			return lvl;
		}
		float minLevel = -lvl;
		if (x < minLevel) {
			return minLevel;
		}
		return x;
	}

	/// <summary>
	/// Hashes x to a pseudo-random value that is the same for the same x. Because &lt;&lt; binds
	/// tighter than ^, the first step is x ^ (x &lt;&lt; 13). The integer products wrap on
	/// overflow, the mask keeps a non-negative value up to int.MaxValue, and the scale factor maps
	/// that to about 0 to 2, so the result runs from about -1 to 1.
	/// </summary>
	public static float Noise1(int x) {
		x = x ^ x << 13;
		return 1f - ((x * x * 15731 + 789221) * x - 771171059 & int.MaxValue) * 9.313226e-10f;
	}

	/// <summary>
	/// x is taken in radians: dividing by TWO_PI turns it into cycles, so x equal to 2.5 times
	/// TWO_PI becomes 2.5 before the value from _ftol is subtracted.
	/// </summary>
	public static float Sawtooth(float x) {
		x /= TWO_PI;
		return x - _ftol(x);
	}

	/// <summary>
	/// coeff must point to two floats that carry the filter's state between calls, one pair per
	/// signal being filtered. Both are read before either is written, and the second stage combines
	/// the new first-stage value with the old second value. The feedback gain is q times (1/(1-f) +
	/// 1), which rises as f nears 1; an f of 0.5 gives 3q.
	/// </summary>
	public static unsafe float LowPassResonantFilter(float x, float f, float q, float* coeff) {
		float buf0 = *coeff;
		float buf1 = coeff[1];
		float input = (1 / (1 - f) + 1) * q * (buf0 - buf1) + (x - buf0);
		float stage1 = input * f + buf0;
		*coeff = stage1;
		float result = (stage1 - buf1) * f + buf1;
		coeff[1] = result;
		return result;
	}

	/// <summary>
	/// Acts on one message value only, setting the event whose handle arrives through dwInstance,
	/// the instance value given when the callback was registered; every other message is ignored.
	/// </summary>
	public static unsafe void waveOutProc(HWAVEOUT__* hwo, uint uMsg, uint dwInstance, uint dwParam1, uint dwParam2) {
		if (uMsg == 957u) {
			SetEvent((void*)dwInstance);
		}
	}

	public static float NoteToFrequency(sbyte note) {
		// Uses twelve steps per doubling. Note 45 gives 440 * TWO_PI, note 57 gives twice that, and
		// note 33 gives half.
		return (float)Math.Pow(2.0, (note - 45) * 0.0833333358168602f) * TWO_PI * 440;
	}

	/// <summary>
	/// Like sqrtf, the power is computed in double and narrowed to float.
	/// </summary>
	public static float powf(float _X, float _Y) {
		return (float)Math.Pow(_X, _Y);
	}
}
