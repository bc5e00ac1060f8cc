/*
 * Captures microphone audio and streams it to a camera's socket connection. StartAudioCapture
 * hands the work to a thread-pool thread, which first runs InitAudioBuffers to build a two-half
 * looping capture buffer whose end-of-half notifications signal one AutoResetEvent. AudioStreaming
 * then waits on that event, reads the half just filled, encodes it with a lookup table and
 * prefixes an ASCII header before sending it. The stopPending flag is shared by every method:
 * StopAudio, a failed setup or a lost socket sets it, and the loop then ends and releases the
 * buffer and the event.
 */
using Microsoft.DirectX.DirectSound;
using System;
using System.Text;
using System.Windows.Forms;
using System.Threading;

namespace ObleNex.DraveRel
{
    public class AudioCapture
    {
        private Camera camera;
        private Control owner;

        /// <summary>
        /// Looping capture buffer that is rebuilt by InitAudioBuffers on each start and released
        /// when AudioStreaming ends.
        /// </summary>
        private CaptureBuffer inputBuffer;
        /// <summary>
        /// Signalled by both buffer-position notifications, so each wake-up means one half of the
        /// buffer has just been filled.
        /// </summary>
        private AutoResetEvent autoResetEvent;

        /// <summary>
        /// ASCII header bytes copied in front of every encoded block that is sent.
        /// </summary>
        private byte[] headerInBytes;

        /// <summary>
        /// Capture buffer length in bytes, which AudioStreaming also uses to wrap its read offset.
        /// </summary>
        private int inputBufferSize;
        /// <summary>
        /// Written by StopAudio and by the capture thread, and checked by the loop after each
        /// wake-up.
        /// </summary>
        private bool stopPending;

        private static long instanceCount = 0;

        private delegate void SetCoperativeLevelDelegate(Device device);

        /// <summary>
        /// Construkctor
        /// </summary>
        /// <param name="camera"></param>
        /// <param name="owner"></param>
        public AudioCapture(Camera camera, Control owner)
        {
            this.camera = camera;
            this.owner = owner;
            Interlocked.Increment(ref instanceCount);
        }

        /// <summary>
        /// Start Audio Capture
        /// </summary>
        public void StartAudioCapture()
        {
            // Capture and streaming run on a thread-pool thread through BeginInvoke, so this call
            // returns at once; errors are only logged. A start after StopAudio captures again.
            stopPending = false;
            ThreadStart cameraThread = delegate()
            {
                try
                {
                    InitAudioBuffers();
                    AudioStreaming();
                }
                catch (Exception ex)
                {
                    global::DraveRel.Logger.WriteMessage("Audio capture exception: " + ex.Message + ", " + ex.StackTrace);
                }
            };
            // The callback is empty, so nothing waits on or observes the delegate's completion.
            cameraThread.BeginInvoke(new AsyncCallback(AudioCaptureCallback), null);
        }

        private void AudioCaptureCallback(IAsyncResult ar)
        {
        }

        private void InitAudioBuffers()
        {
            try
            {
                // A buffer left from an earlier start is released before a new one is created.
                if (inputBuffer != null && !inputBuffer.Disposed)
                {
                    inputBuffer.Dispose();
                    inputBuffer = null;
                }
                WaveFormat inputWaveFormat = new WaveFormat();
                inputWaveFormat.FormatTag = WaveFormatTag.Pcm;
                inputWaveFormat.Channels = 1;
                inputWaveFormat.SamplesPerSecond = 8000;
                inputWaveFormat.BitsPerSample = 16;
                // With 1 channel of 16 bits, BlockAlign is 1 * 2 = 2 bytes and the average rate is
                // 2 * 8000 = 16000 bytes per second.
                inputWaveFormat.BlockAlign = (short)(inputWaveFormat.Channels * (inputWaveFormat.BitsPerSample / 8));
                inputWaveFormat.AverageBytesPerSecond = inputWaveFormat.BlockAlign * inputWaveFormat.SamplesPerSecond;

                int numNotifyColumns = 2;
                int numEntriesPerNotify = 1600;
                // 2 * 1600 = 3200 bytes, which is 0.2 seconds of audio, so each 1600-byte half
                // holds 800 samples or 0.1 seconds.
                inputBufferSize = numNotifyColumns * numEntriesPerNotify;

                Guid g = DSoundHelper.DefaultCaptureDevice;
                Capture device = new Capture(g);
                CaptureBufferDescription capDesc = new CaptureBufferDescription();
                capDesc.Format = inputWaveFormat;
                capDesc.BufferBytes = inputBufferSize;
                inputBuffer = new CaptureBuffer(capDesc, device);

                Device playDevice = new Device();
                // Reaches the owning control's UI thread through SetCoperativeLevel, because this
                // code runs on a thread-pool thread.
                SetCoperativeLevel(playDevice);

                autoResetEvent = new AutoResetEvent(false);

                Notify notify = new Notify(inputBuffer);
                BufferPositionNotify notification1 = new BufferPositionNotify();
                // Fires at byte 1599, the last byte of the first half, and the second notification
                // fires at byte 3199, the end of the buffer.
                notification1.Offset = inputBuffer.Caps.BufferBytes / 2 - 1;
                notification1.EventNotifyHandle = autoResetEvent.SafeWaitHandle.DangerousGetHandle();
                BufferPositionNotify notification2 = new BufferPositionNotify();
                notification2.Offset = inputBuffer.Caps.BufferBytes - 1;
                notification2.EventNotifyHandle = autoResetEvent.SafeWaitHandle.DangerousGetHandle();
                notify.SetNotificationPositions(new BufferPositionNotify[] { notification1, notification2 });

                string audioHeader = "audio: 800 ulaw ";
                headerInBytes = Encoding.ASCII.GetBytes(audioHeader);

                // Passing true makes the capture loop around the buffer until Stop is called.
                inputBuffer.Start(true);
            }
            catch (Exception ex)
            {
                // Nothing can be captured: AudioStreaming then only releases what was built.
                global::DraveRel.Logger.WriteMessage("Audio capture exception: " + ex.Message + ", " + ex.StackTrace);
                stopPending = true;
            }
        }

        /// <summary>
        /// Set device coperative level
        /// </summary>
        /// <param name="device"></param>
        private void SetCoperativeLevel(Device device)
        {
            // When called off the UI thread, the method re-invokes itself through owner.Invoke,
            // which blocks until it has run on that thread, where InvokeRequired is false.
            if (!owner.InvokeRequired)
            {
                device.SetCooperativeLevel(owner, CooperativeLevel.Priority);
                return;
            }
            owner.Invoke(new SetCoperativeLevelDelegate(SetCoperativeLevel), device);
            return;
        }

        /// <summary>
        /// Asynchronous task read from inputbuffer and send sound back to camera
        /// </summary>
        private void AudioStreaming()
        {
            int samplesPerRead = 800;
            int offset = 0;
            while (!stopPending)
            {
                try
                {
                    autoResetEvent.WaitOne();

                    // Reads 800 shorts, which is 1600 bytes and exactly one half of the buffer.
                    Array rawSamples = inputBuffer.Read(offset, typeof(short), LockFlag.None, samplesPerRead);

                    // Reencode sample to ulaw
                    byte[] encodedBuffer = EncodeOutputBuffer(rawSamples);

                    byte[] encodedMessageBuffer = new byte[headerInBytes.Length + encodedBuffer.Length];
                    Array.Copy(headerInBytes, 0, encodedMessageBuffer, 0, headerInBytes.Length);
                    Array.Copy(encodedBuffer, 0, encodedMessageBuffer, headerInBytes.Length, encodedBuffer.Length);

                    // Alternates between the two halves: 0 becomes 1600, and (1600 + 1600) % 3200
                    // becomes 0 again.
                    offset = (offset + 1600) % inputBufferSize;

                    // A stop that arrived while the block was being read and encoded is honoured
                    // before anything is sent.
                    if (stopPending)
                        break;

                    if (camera.SocketConnection != null && camera.SocketConnection.Connected)
                        camera.SocketConnection.Send(encodedMessageBuffer);
                    else
                    {
                        global::DraveRel.Logger.WriteMessage(camera + ": no sockect connection to camera. Can not send captured audio data.");
                        // With no connection the loop ends at its next condition check instead of
                        // capturing data it cannot send.
                        StopAudio();
                    }
                }
                catch (Exception ex)
                {
                    // A failed iteration is only logged and the loop goes on to wait for the next
                    // notification.
                    global::DraveRel.Logger.WriteMessage("Error streaming audio: " + ex.Message + ", " + ex.StackTrace);
                }

            }
            // Cleanup runs however the loop ended, including after a failed InitAudioBuffers that
            // set stopPending.
            if (inputBuffer != null && !inputBuffer.Disposed)
            {
                inputBuffer.Stop();
                inputBuffer.Dispose();
                inputBuffer = null;
            }
            headerInBytes = null;
            if (autoResetEvent != null)
            {
                autoResetEvent.Close();
            }
        }

        /// <summary>
        /// Convert a buffer of raw data to mu-law
        /// </summary>
        /// <param name="rawOutputBuffer"></param>
        /// <returns></returns>
        static private byte[] EncodeOutputBuffer(Array rawOutputBuffer)
        {
            byte[] mulaw = new byte[rawOutputBuffer.Length];

            for (int i = 0; i < rawOutputBuffer.Length; i++)
            {
                Int16 linear = (Int16)rawOutputBuffer.GetValue(i);
                // Masking with 0xFFFF turns the signed sample into an index from 0 to 65535, so -1
                // becomes 65535 and 32767 stays 32767.
                mulaw[i] = global::DraveRel.MuLawEncoder.pcmToMuLawMap[linear & 0xFFFF];
            }
            return mulaw;
        }



        /// <summary>
        /// Stop capture task
        /// </summary>
        internal void StopAudio()
        {
            // Only sets the flag; the streaming thread sees it after its current wait and then
            // releases the capture resources.
            stopPending = true;
        }


    }
}
