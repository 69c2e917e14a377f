// Stand-in for the Windows sound device (the waveOut functions) and the event functions. No sound
// comes out: each written buffer is held for as long as it would play, then marked done
// (WHDR_DONE) and reported to the first commit's Module.waveOutProc as WOM_DONE. Handles are small
// integers, so that they survive the uint parameters.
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

	public static unsafe void* CreateEventA(_SECURITY_ATTRIBUTES* p0, int p1, int p2, sbyte* p3) {
		return (void*)NewHandle(new EventWaitHandle(p2 != 0, p1 != 0 ? EventResetMode.ManualReset : EventResetMode.AutoReset));
	}

	public static unsafe int SetEvent(void* p0) {
		EventWaitHandle e = Get<EventWaitHandle>(p0);
		return e != null && e.Set() ? 1 : 0;
	}

	/// <summary>Returns 0 when the event was set, 0x102 (WAIT_TIMEOUT) when the time ran out.</summary>
	public static unsafe uint WaitForSingleObject(void* p0, uint p1) {
		EventWaitHandle e = Get<EventWaitHandle>(p0);
		if (e == null) {
			return 0xFFFFFFFF;
		}
		return e.WaitOne(p1 == 0xFFFFFFFF ? -1 : (int)p1) ? 0u : 0x102u;
	}

	public static unsafe int CloseHandle(void* p0) {
		lock (handles) {
			object o;
			if (!handles.TryGetValue((int)p0, out o)) {
				return 0;
			}
			handles.Remove((int)p0);
			if (o is IDisposable) {
				((IDisposable)o).Dispose();
			}
			return 1;
		}
	}

	public static unsafe uint waveOutOpen(HWAVEOUT__** p0, uint p1, tWAVEFORMATEX* p2, uint p3, uint p4, uint p5) {
		WaveDevice device = new WaveDevice();
		device.instance = p4;
		device.bytesPerSecond = p2->nAvgBytesPerSec;
		int handle = NewHandle(device);
		*p0 = (HWAVEOUT__*)handle;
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

	public static unsafe uint waveOutPrepareHeader(HWAVEOUT__* p0, wavehdr_tag* p1, uint p2) {
		p1->dwFlags |= WHDR_PREPARED;
		return 0;
	}

	public static unsafe uint waveOutUnprepareHeader(HWAVEOUT__* p0, wavehdr_tag* p1, uint p2) {
		p1->dwFlags &= ~WHDR_PREPARED;
		return 0;
	}

	public static unsafe uint waveOutWrite(HWAVEOUT__* p0, wavehdr_tag* p1, uint p2) {
		WaveDevice device = Get<WaveDevice>(p0);
		if (device == null) {
			return 5;
		}
		lock (device) {
			p1->dwFlags &= ~WHDR_DONE;
			device.queue.Enqueue((IntPtr)p1);
			Monitor.PulseAll(device);
		}
		return 0;
	}

	/// <summary>Stops playing: every buffer still queued is marked done and reported at once.</summary>
	public static unsafe uint waveOutReset(HWAVEOUT__* p0) {
		WaveDevice device = Get<WaveDevice>(p0);
		if (device == null) {
			return 5;
		}
		lock (device) {
			while (device.queue.Count > 0) {
				((wavehdr_tag*)device.queue.Dequeue())->dwFlags |= WHDR_DONE;
				waveOutProc(p0, 957, device.instance, 0, 0);
			}
			device.playedUntil = 0;
			Monitor.PulseAll(device);
		}
		return 0;
	}

	public static unsafe uint waveOutClose(HWAVEOUT__* p0) {
		WaveDevice device = Get<WaveDevice>(p0);
		if (device == null) {
			return 5;
		}
		lock (device) {
			device.closed = true;
			Monitor.PulseAll(device);
		}
		CloseHandle(p0);
		return 0;
	}
}
