// Stand-in for the Win32 and C runtime types that Module.cs's declarations name. Handles are
// empty structs used only through pointers; the rest hold just the fields that are used.
public struct HWND__ { }
public struct HDC__ { }
public struct HFONT__ { }
public struct HPEN__ { }
public struct HBRUSH__ { }
public struct HINSTANCE__ { }
public struct HWAVEOUT__ { }
public struct _iobuf { }
public struct _RTL_CRITICAL_SECTION { }
public struct _SECURITY_ATTRIBUTES { }

public struct tagPOINT {
	public int x;
	public int y;
}

public struct tagRECT {
	public int left;
	public int top;
	public int right;
	public int bottom;
}

public unsafe struct wavehdr_tag {
	public sbyte* lpData;
	public uint dwBufferLength;
	public uint dwFlags;
}

public struct tWAVEFORMATEX {
	public ushort wFormatTag;
	public ushort nChannels;
	public uint nSamplesPerSec;
	public uint nAvgBytesPerSec;
	public ushort nBlockAlign;
	public ushort wBitsPerSample;
	public ushort cbSize;
}
