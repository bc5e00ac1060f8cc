// Stand-in for Microsoft.DirectX.DirectSound (Windows only). Skeleton: filled by issue 6.
using System;
using System.Windows.Forms;

namespace Microsoft.DirectX.DirectSound
{
    public enum WaveFormatTag { Pcm = 1 }
    public enum CooperativeLevel { Normal = 1, Priority = 2 }
    public enum LockFlag { None = 0, FromWriteCursor = 1, EntireBuffer = 2 }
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
    public class Capture
    {
        public Capture(Guid device) { throw new NotImplementedException("issue 6"); }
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
    public class CaptureBuffer : IDisposable
    {
        public CaptureBuffer(CaptureBufferDescription desc, Capture device) { throw new NotImplementedException("issue 6"); }
        public bool Disposed { get { throw new NotImplementedException("issue 6"); } }
        public CaptureBufferCaps Caps { get { throw new NotImplementedException("issue 6"); } }
        public void Start(bool looping) { throw new NotImplementedException("issue 6"); }
        public void Stop() { throw new NotImplementedException("issue 6"); }
        public Array Read(int offset, Type type, LockFlag flag, params int[] ranks) { throw new NotImplementedException("issue 6"); }
        public void Dispose() { throw new NotImplementedException("issue 6"); }
    }
    public class Device
    {
        public void SetCooperativeLevel(Control owner, CooperativeLevel level) { throw new NotImplementedException("issue 6"); }
    }
    public struct BufferPositionNotify
    {
        public int Offset;
        public IntPtr EventNotifyHandle;
    }
    public class Notify
    {
        public Notify(CaptureBuffer buffer) { throw new NotImplementedException("issue 6"); }
        public void SetNotificationPositions(BufferPositionNotify[] positions) { throw new NotImplementedException("issue 6"); }
    }
}
