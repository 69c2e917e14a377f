// Stand-in for the C runtime's _ftol: converts a float to int, truncating toward zero.
internal partial class Module {
	public static int _ftol(float x) {
		return (int)x;
	}
}
