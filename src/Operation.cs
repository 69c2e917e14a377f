using System.Runtime.InteropServices;

/// <summary>
/// One node of an instrument's graph. type (offset 4) is the opcode that its Compile function
/// writes; the float parameters start at offset 164, 4 bytes apart. input holds the index of the
/// operation feeding each input, or -1.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 180)]
public unsafe struct Operation {
	[FieldOffset(0)] public int x;
	[FieldOffset(4)] public int type;
	[FieldOffset(8)] public int y;
	[FieldOffset(12)] public fixed int input[3];
	[FieldOffset(164)] public fixed float param[4];
}

public struct PushConstOperation { public Operation op; }
public struct PushStreamOperation { public Operation op; }
public struct PushNoteOperation { public Operation op; }
public struct PushTimeOperation { public Operation op; }
public struct PushCurrentOperation { public Operation op; }
public struct OscSinOperation { public Operation op; }
public struct OscSinGOperation { public Operation op; }
public struct OscSawOperation { public Operation op; }
public struct OscSawGOperation { public Operation op; }
public struct OscNoiseOperation { public Operation op; }
public struct OscExpOperation { public Operation op; }
public struct AddOperation { public Operation op; }
public struct MulOperation { public Operation op; }
public struct FilterOperation { public Operation op; }
public struct AdsrOperation { public Operation op; }
public struct PanOperation { public Operation op; }
public struct EchoOperation { public Operation op; }
public struct CompressOperation { public Operation op; }

/// <summary>
/// An instrument: its name (zero-terminated) at 0, the stream values note, noteLen and volume at
/// 129, 130 and 131, its operations inline, and the program compiled from them.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct Instrument {
	public fixed sbyte name[128];
	public sbyte unused;
	public sbyte note;
	public sbyte noteLen;
	public sbyte volume;
	public int opCount;
	public fixed byte ops[Module.MAX_OPERATIONS * 180];
	public int programLen;
	public int stackSize;
	public fixed sbyte program[Module.MAX_PROGRAM];
}
