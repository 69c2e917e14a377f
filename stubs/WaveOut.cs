// Stand-in for the Windows sound device (the waveOut functions) and the event functions. No sound
// comes out: each written buffer is held for as long as it would play, then marked done
// (WHDR_DONE) and reported to Module.waveOutProc as WOM_DONE. Handles are small integers, so that
// they survive the uint parameters.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

internal partial class Module {
	public const uint WHDR_DONE = 1;
	public const uint WHDR_PREPARED = 2;
	static readonly Dictionary<int, object> handles = new Dictionary<int, object>();
	static int lastHandle;

	class WaveDevice {
		public uint instance;
		public uint bytesPerSecond;
		public readonly Queue<IntPtr> queue = new Queue<IntPtr>();
		public readonly Stopwatch clock = Stopwatch.StartNew();
		public double playedUntil;
		public bool closed;
	}

	static int NewHandle(object o) {
		lock (handles) {
			handles[++lastHandle] = o;
			return lastHandle;
		}
	}

	static unsafe T Get<T>(void* h) where T : class {
		lock (handles) {
			object o;
			handles.TryGetValue((int)h, out o);
			return o as T;
		}
	}

	public static unsafe void* CreateEventA(_SECURITY_ATTRIBUTES* eventAttributes, int manualReset, int initialState, sbyte* name) {
		return (void*)NewHandle(new EventWaitHandle(initialState != 0, manualReset != 0 ? EventResetMode.ManualReset : EventResetMode.AutoReset));
	}

	public static unsafe int SetEvent(void* ev) {
		EventWaitHandle e = Get<EventWaitHandle>(ev);
		return e != null && e.Set() ? 1 : 0;
	}

	/// <summary>Returns 0 when the event was set, 0x102 (WAIT_TIMEOUT) when the time ran out.</summary>
	public static unsafe uint WaitForSingleObject(void* handle, uint milliseconds) {
		EventWaitHandle e = Get<EventWaitHandle>(handle);
		if (e == null) {
			return 0xFFFFFFFF;
		}
		return e.WaitOne(milliseconds == 0xFFFFFFFF ? -1 : (int)milliseconds) ? 0u : 0x102u;
	}

	public static unsafe int CloseHandle(void* handle) {
		lock (handles) {
			object o;
			if (!handles.TryGetValue((int)handle, out o)) {
				return 0;
			}
			handles.Remove((int)handle);
			if (o is IDisposable) {
				((IDisposable)o).Dispose();
			}
			return 1;
		}
	}

	public static unsafe uint waveOutOpen(HWAVEOUT__** hwo, uint deviceId, tWAVEFORMATEX* format, uint callback, uint instance, uint flags) {
		WaveDevice device = new WaveDevice();
		device.instance = instance;
		device.bytesPerSecond = format->nAvgBytesPerSec;
		int handle = NewHandle(device);
		*hwo = (HWAVEOUT__*)handle;
		Thread thread = new Thread(() => PlayDevice((HWAVEOUT__*)handle, device));
		thread.IsBackground = true;
		thread.Start();
		return 0;
	}

	static unsafe void PlayDevice(HWAVEOUT__* hwo, WaveDevice device) {
		lock (device) {
			while (!device.closed) {
				if (device.queue.Count == 0) {
					Monitor.Wait(device);
					continue;
				}
				wavehdr_tag* hdr = (wavehdr_tag*)device.queue.Peek();
				device.playedUntil = Math.Max(device.playedUntil, device.clock.Elapsed.TotalSeconds) + (double)hdr->dwBufferLength / device.bytesPerSecond;
				double wait;
				// A write wakes this early: wait on until the buffer has played, unless it was reset.
				while ((wait = device.playedUntil - device.clock.Elapsed.TotalSeconds) > 0 && device.queue.Count > 0 && device.queue.Peek() == (IntPtr)hdr) {
					Monitor.Wait(device, TimeSpan.FromSeconds(wait));
				}
				if (device.queue.Count > 0 && device.queue.Peek() == (IntPtr)hdr) {
					device.queue.Dequeue();
					hdr->dwFlags |= WHDR_DONE;
					waveOutProc(hwo, 957, device.instance, 0, 0);
				}
			}
		}
	}

	public static unsafe uint waveOutPrepareHeader(HWAVEOUT__* hwo, wavehdr_tag* hdr, uint size) {
		hdr->dwFlags |= WHDR_PREPARED;
		return 0;
	}

	public static unsafe uint waveOutUnprepareHeader(HWAVEOUT__* hwo, wavehdr_tag* hdr, uint size) {
		hdr->dwFlags &= ~WHDR_PREPARED;
		return 0;
	}

	public static unsafe uint waveOutWrite(HWAVEOUT__* hwo, wavehdr_tag* hdr, uint size) {
		WaveDevice device = Get<WaveDevice>(hwo);
		if (device == null) {
			return 5;
		}
		lock (device) {
			hdr->dwFlags &= ~WHDR_DONE;
			device.queue.Enqueue((IntPtr)hdr);
			Monitor.PulseAll(device);
		}
		return 0;
	}

	/// <summary>Stops playing: every buffer still queued is marked done and reported at once.</summary>
	public static unsafe uint waveOutReset(HWAVEOUT__* hwo) {
		WaveDevice device = Get<WaveDevice>(hwo);
		if (device == null) {
			return 5;
		}
		lock (device) {
			while (device.queue.Count > 0) {
				((wavehdr_tag*)device.queue.Dequeue())->dwFlags |= WHDR_DONE;
				waveOutProc(hwo, 957, device.instance, 0, 0);
			}
			device.playedUntil = 0;
			Monitor.PulseAll(device);
		}
		return 0;
	}

	public static unsafe uint waveOutClose(HWAVEOUT__* hwo) {
		WaveDevice device = Get<WaveDevice>(hwo);
		if (device == null) {
			return 5;
		}
		lock (device) {
			device.closed = true;
			Monitor.PulseAll(device);
		}
		CloseHandle(hwo);
		return 0;
	}
}
