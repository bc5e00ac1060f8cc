// Stand-in for Microsoft.DirectX.DirectSound (Windows only): the microphone reads raw 8 kHz 16-bit mono PCM from the file in DRAVEREL_MICROPHONE, the speaker appends to the file in DRAVEREL_SPEAKER.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32.SafeHandles;

namespace Microsoft.DirectX.DirectSound
{
    public enum WaveFormatTag { Pcm = 1 }
    public enum CooperativeLevel { Priority = 2 }
    public enum LockFlag { None = 0, EntireBuffer = 2 }
    public enum BufferPlayFlags { Default = 0 }

    public class WaveFormat
    {
        public WaveFormatTag FormatTag;
        public short Channels;
        public int SamplesPerSecond;
        public short BitsPerSample;
        public short BlockAlign;
        public int AverageBytesPerSecond;
    }

    public static class DSoundHelper
    {
        public static Guid DefaultCaptureDevice { get { return Guid.Empty; } }
    }

    /// <summary>
    /// The capture device; the only one here is the microphone file.
    /// </summary>
    public class Capture
    {
        public Capture(Guid device)
        {
        }
    }

    public class CaptureBufferDescription
    {
        public WaveFormat Format;
        public int BufferBytes;
    }

    public class CaptureBufferCaps
    {
        public int BufferBytes;
    }

    /// <summary>
    /// A circular buffer filled in real time from the file in DRAVEREL_MICROPHONE (raw 8 kHz
    /// 16-bit mono PCM, little-endian). When the file is unset, missing or at its end, it fills
    /// with silence; the file is read once, not looped.
    /// </summary>
    public class CaptureBuffer : IDisposable
    {
        private const string MicrophoneVariable = "DRAVEREL_MICROPHONE";

        /// <summary>
        /// The capture thread writes this many milliseconds of audio at a time.
        /// </summary>
        private const int ChunkMilliseconds = 20;

        private readonly object bufferLock = new object();
        private readonly byte[] buffer;
        private readonly int bytesPerSecond;
        private readonly CaptureBufferCaps caps = new CaptureBufferCaps();
        private BufferPositionNotify[] positions = new BufferPositionNotify[0];
        private Thread captureThread;
        private volatile bool stopRequested;
        private bool disposed;

        public CaptureBuffer(CaptureBufferDescription desc, Capture device)
        {
            buffer = new byte[desc.BufferBytes];
            caps.BufferBytes = desc.BufferBytes;
            bytesPerSecond = desc.Format.AverageBytesPerSecond;
        }

        public bool Disposed
        {
            get { return disposed; }
        }

        public CaptureBufferCaps Caps
        {
            get { return caps; }
        }

        internal void SetPositions(BufferPositionNotify[] notifyPositions)
        {
            lock (bufferLock)
            {
                positions = (BufferPositionNotify[])notifyPositions.Clone();
            }
        }

        public void Start(bool looping)
        {
            if (captureThread != null)
            {
                return;
            }
            stopRequested = false;
            captureThread = new Thread(delegate() { CaptureLoop(looping); });
            captureThread.IsBackground = true;
            captureThread.Name = "DirectSound stand-in capture";
            captureThread.Start();
        }

        /// <summary>
        /// Ends the capture thread and waits for it, so no notification is signalled afterwards.
        /// </summary>
        public void Stop()
        {
            Thread thread = captureThread;
            stopRequested = true;
            if (thread != null && thread != Thread.CurrentThread)
            {
                thread.Join();
            }
            captureThread = null;
        }

        /// <summary>
        /// Returns ranks[0] samples of type (short) from the buffer, starting at the byte offset and
        /// wrapping at its end.
        /// </summary>
        public Array Read(int offset, Type type, LockFlag flag, params int[] ranks)
        {
            int count = ranks[0];
            short[] samples = new short[count];
            lock (bufferLock)
            {
                for (int i = 0; i < count; i++)
                {
                    int low = buffer[(offset + 2 * i) % buffer.Length];
                    int high = buffer[(offset + 2 * i + 1) % buffer.Length];
                    samples[i] = (short)(low | (high << 8));
                }
            }
            return samples;
        }

        public void Dispose()
        {
            Stop();
            disposed = true;
        }

        private void CaptureLoop(bool looping)
        {
            Stream microphone = OpenMicrophone();
            try
            {
                Stopwatch clock = Stopwatch.StartNew();
                long written = 0;
                byte[] chunk = new byte[buffer.Length];
                while (!stopRequested)
                {
                    // Everything that the elapsed time says the microphone has recorded by now.
                    long due = clock.ElapsedMilliseconds * bytesPerSecond / 1000;
                    due -= due % 2;
                    if (!looping && due > buffer.Length)
                    {
                        due = buffer.Length;
                    }
                    while (written < due && !stopRequested)
                    {
                        int position = (int)(written % buffer.Length);
                        int length = (int)Math.Min(due - written, buffer.Length - position);
                        int read = 0;
                        if (microphone != null)
                        {
                            read = ReadFully(microphone, chunk, length);
                        }
                        Array.Clear(chunk, read, length - read);
                        BufferPositionNotify[] notify;
                        lock (bufferLock)
                        {
                            Array.Copy(chunk, 0, buffer, position, length);
                            notify = positions;
                        }
                        written += length;
                        foreach (BufferPositionNotify n in notify)
                        {
                            // Signalled once the byte at its offset has been written.
                            if (n.Offset >= position && n.Offset < position + length)
                            {
                                Signal(n.EventNotifyHandle);
                            }
                        }
                    }
                    if (!looping && written >= buffer.Length)
                    {
                        break;
                    }
                    Thread.Sleep(ChunkMilliseconds);
                }
            }
            finally
            {
                if (microphone != null)
                {
                    microphone.Dispose();
                }
            }
        }

        private static Stream OpenMicrophone()
        {
            string path = Environment.GetEnvironmentVariable(MicrophoneVariable);
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }
            return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }

        private static int ReadFully(Stream stream, byte[] data, int length)
        {
            int total = 0;
            while (total < length)
            {
                int count = stream.Read(data, total, length - total);
                if (count == 0)
                {
                    break;
                }
                total += count;
            }
            return total;
        }

        private static void Signal(IntPtr handle)
        {
            using (EventWaitHandle wait = new EventWaitHandle(false, EventResetMode.AutoReset))
            {
                // The caller keeps ownership of its event; the wrapper only sets it.
                wait.SafeWaitHandle = new SafeWaitHandle(handle, false);
                wait.Set();
            }
        }
    }

    public struct BufferPositionNotify
    {
        public int Offset;
        public IntPtr EventNotifyHandle;
    }

    public class Notify
    {
        private readonly CaptureBuffer buffer;

        public Notify(CaptureBuffer buffer)
        {
            this.buffer = buffer;
        }

        public void SetNotificationPositions(BufferPositionNotify[] positions)
        {
            buffer.SetPositions(positions);
        }
    }

    /// <summary>
    /// The playback device.
    /// </summary>
    public class Device
    {
        /// <summary>
        /// Nothing is shared with other programs here, so any level is accepted as it is; the
        /// owner must still have a window (a disposed one throws).
        /// </summary>
        public void SetCooperativeLevel(Control owner, CooperativeLevel level)
        {
            IntPtr window = owner.Handle;
        }
    }

    public class BufferDescription
    {
        public WaveFormat Format;
        public int BufferBytes;
        public bool GlobalFocus;

        public BufferDescription(WaveFormat format)
        {
            Format = format;
        }
    }

    /// <summary>
    /// The speaker: every Write appends its samples as 16-bit little-endian PCM to the file in
    /// DRAVEREL_SPEAKER; with the variable unset they are dropped.
    /// </summary>
    public class SecondaryBuffer : IDisposable
    {
        private const string SpeakerVariable = "DRAVEREL_SPEAKER";

        private static readonly object speakerLock = new object();

        public SecondaryBuffer(BufferDescription desc, Device device)
        {
        }

        public void Write(int bufferStartingLocation, Array data, LockFlag flag)
        {
            string path = Environment.GetEnvironmentVariable(SpeakerVariable);
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            short[] samples = (short[])data;
            byte[] bytes = new byte[samples.Length * 2];
            for (int i = 0; i < samples.Length; i++)
            {
                bytes[2 * i] = (byte)samples[i];
                bytes[2 * i + 1] = (byte)(samples[i] >> 8);
            }
            lock (speakerLock)
            {
                using (FileStream speaker = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                {
                    speaker.Write(bytes, 0, bytes.Length);
                }
            }
        }

        /// <summary>
        /// Write already hands the samples to the speaker file, so Play, Stop and Dispose have
        /// nothing left to do.
        /// </summary>
        public void Play(int priority, BufferPlayFlags flags)
        {
        }

        public void Stop()
        {
        }

        public void Dispose()
        {
        }
    }
}
