/*
 * Entry point: runs Module.WinMain and returns its result as the process exit code.
 */
using System;

internal static class Program {
	[STAThread]
	static unsafe int Main() {
		return Module.WinMain(null, null, null, 1);
	}
}
