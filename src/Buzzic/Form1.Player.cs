/*
 * Plays the song on a worker thread through two waveOut buffers and can write the same samples to
 * a WAV file, while a UI timer shows the playing step and the levels. Each step, every instrument
 * renders into a float mix window that reaches 128 steps ahead; the window's first step is scaled
 * by the master volume, clipped, converted to 16-bit stereo and queued, and then the window slides
 * on by one step. playingStep, maxSampleVol and maxMasterVol are written by the thread and read by
 * timer1_Tick.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Buzzic
{
	public partial class Form1
	{
		// The song step being played, or -1; the grid marks its row.
		private volatile int playingStep = -1;
		private int shownStep = -1;
		// The WAV file being written, or null.
		private BinaryWriter wav;

		unsafe private void PlayThreadProc()
		{
			const int BUFFERS = 2;
			int stepLen = Module.g_stepLength;
			// Reaches as far as the longest note (127 steps); echoes past it are cut.
			int reach = 128 * stepLen;
			float[] mix = new float[reach * 2];

			if(writeToWAV)
			{
				writeToWAV = false;
				// Cleared so only this play writes a WAV; the header goes out now with size 0 and
				// is rewritten with the real size when playing ends.
				wavSize = 0;
				wav = new BinaryWriter(new FileStream(saveFileDialog2.FileName, FileMode.Create));
				WriteWAVHeader();
			}

			void* ev = Module.CreateEventA(null, 0, 0, null);
			HWAVEOUT__* hwo = Module.OpenWaveOut(ev);

			// One block backs both buffers; each step is stepLen frames of 16-bit stereo, 4 bytes
			// a frame.
			IntPtr data = Marshal.AllocHGlobal(BUFFERS * stepLen * 4);
			wavehdr_tag* hdr = stackalloc wavehdr_tag[BUFFERS];
			for(int i = 0; i < BUFFERS; i++)
			{
				hdr[i].lpData = (sbyte*)data + i * stepLen * 4;
				hdr[i].dwBufferLength = (uint)stepLen * 4;
				hdr[i].dwFlags = 0;
				Module.waveOutPrepareHeader(hwo, hdr + i, (uint)sizeof(wavehdr_tag));
				// Marked done before first use, so the first WaitDone on each buffer returns at
				// once.
				hdr[i].dwFlags |= Module.WHDR_DONE;
			}

			// Each sequence row spans 16 steps: startSeq 2 and endSeq 3 play steps 32 to 63.
			int first = startSeq * 16, last = endSeq * 16 + 15;
			for(int step = first, cur = 0; !stopPlaying; cur = (cur + 1) % BUFFERS)
			{
				playingStep = step;
				fixed(float* m = mix)
					for(int i = 0; i < Module.g_instrumentCount; i++)
						Module.RenderNote(Module.g_instruments + i, step, m, reach);

				WaitDone(hdr + cur, ev);
				short* pcm = (short*)hdr[cur].lpData;
				float peak = 0, masterPeak = 0;
				for(int i = 0; i < stepLen * 2; i++)
				{
					float v = mix[i];
					peak = Math.Max(peak, Math.Abs(v));
					v *= Module.g_masterVolume;
					masterPeak = Math.Max(masterPeak, Math.Abs(v));
					mix[i] = v = Module.CutLevel(v, 1);
					pcm[i] = (short)(v * 32767);
					if(wav != null)
						wav.Write(pcm[i]);
				}
				// The peaks of the latest step, before and after the master volume.
				maxSampleVol = peak;
				maxMasterVol = masterPeak;
				Module.waveOutWrite(hwo, hdr + cur, (uint)sizeof(wavehdr_tag));
				if(wav != null)
					wavSize += stepLen * 4;
				Module.KeepOutput(mix, stepLen * 2);
				// Slides the window one step left so that sound rendered past this step plays in
				// later ones: with stepLen 1000, floats 2000 onward move to 0 and the last 2000
				// are zeroed.
				Array.Copy(mix, stepLen * 2, mix, 0, mix.Length - stepLen * 2);
				Array.Clear(mix, mix.Length - stepLen * 2, stepLen * 2);

				if(++step > last)
				{
					if(!cbLooping.Checked)
						break;
					step = first;
				}
			}

			// Lets the last buffers play out, unless stopped.
			for(int i = 0; i < BUFFERS; i++)
				WaitDone(hdr + i, ev);
			Module.waveOutReset(hwo);
			for(int i = 0; i < BUFFERS; i++)
				Module.waveOutUnprepareHeader(hwo, hdr + i, (uint)sizeof(wavehdr_tag));
			Module.waveOutClose(hwo);
			Module.CloseHandle(ev);
			Marshal.FreeHGlobal(data);

			if(wav != null)
			{
				WriteWAVHeader();
				wav.Close();
				wav = null;
			}
			playingStep = -1;

			// Reaching the end without looping is reported to the UI thread through BeginInvoke.
			if(!stopPlaying)
				BeginInvoke(new EventHandler(StopPlayingNotification), new object[] {this, EventArgs.Empty});
		}

		unsafe private void WaitDone(wavehdr_tag* h, void* ev)
		{
			while((h->dwFlags & Module.WHDR_DONE) == 0 && !stopPlaying)
				Module.WaitForSingleObject(ev, 0xFFFFFFFF);
		}

		// The header of 16-bit stereo PCM at 44100 Hz, with wavSize bytes of data.
		private void WriteWAVHeader()
		{
			wav.Seek(0, SeekOrigin.Begin);
			wav.Write("RIFF".ToCharArray());
			// 36 counts the bytes after this field up to the samples: "WAVE", the 24-byte fmt
			// chunk and the 8-byte data chunk header.
			wav.Write(36 + wavSize);
			wav.Write("WAVEfmt ".ToCharArray());
			wav.Write(16);
			wav.Write((short)1);
			wav.Write((short)2);
			wav.Write(44100);
			wav.Write(44100 * 4);
			wav.Write((short)4);
			wav.Write((short)16);
			wav.Write("data".ToCharArray());
			wav.Write(wavSize);
		}

		private void timer1_Tick(object sender, System.EventArgs e)
		{
			lblWAVWrite.Text = wav != null ? "Writing WAV" : writeToWAV ? "WAV on next play" : "";
			if(playThread != null)
			{
				lblSoundInfo.Text = string.Format("Peak {0:0.00}\nMaster {1:0.00}", maxSampleVol, maxMasterVol);
				if(freqAnalyzer != null)
					freqAnalyzer.Invalidate();
				if(outAnalyzer != null)
					outAnalyzer.Invalidate();
			}
			if(playingStep != shownStep)
			{
				shownStep = playingStep;
				RedrawByteSequences();
			}
		}
	}
}
