/*
 * Shows a camera's motion-JPEG HTTP stream in a picture box that zooms each frame to fit.
 * StartMJpegStreaming hands the camera to a BackgroundWorker. Its DoWork reads each part as a
 * 500-byte block holding the header and the start of the JPEG, takes the part's Content-Length,
 * reads the rest of the frame and decodes it, and ProgressChanged then swaps the image in. Other
 * failures, apart from an authorization error or a thread abort, make it poll the camera for up to
 * a minute and reconnect if it answers. StopMJpegStreaming cancels the worker and waits briefly on
 * the mjpegStreamingDone flag, which DoWork clears and sets.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace ObleNex.DraveRel.UI
{
    public class UserControlMJpegStreaming : UserControl
    {
        /// <summary>
        /// Matches a line such as "Content-Length: 12345\r\n"; \d* also accepts zero digits.
        /// </summary>
        private const string ContentLenRegExPattern = "Content-Length: \\d*\\r\\n";

        private IContainer components;
        private PictureBox pictureBoxImage;
        private BackgroundWorker imageStreamWorker;

        /// <summary>
        /// Starts true so a stop before any streaming does not wait. DoWork clears it once the
        /// camera argument is valid and sets it again in its outer finally.
        /// </summary>
        private bool mjpegStreamingDone = true;

        public UserControlMJpegStreaming()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A call while the worker is busy is ignored, even for a different camera, so the running
        /// stream keeps going.
        /// </summary>
        internal void StartMJpegStreaming(Camera camera)
        {
            if (!imageStreamWorker.IsBusy)
            {
                imageStreamWorker.RunWorkerAsync(camera);
            }
        }

        /// <summary>
        /// Blocks the caller for at most about one second, ten sleeps of 100 ms. If DoWork is still
        /// inside a read or the reconnect wait, this returns while streaming continues.
        /// </summary>
        internal void StopMJpegStreaming()
        {
            if (imageStreamWorker != null && imageStreamWorker.IsBusy)
            {
                imageStreamWorker.CancelAsync();
                for (int attempt = 0; !mjpegStreamingDone && attempt < 10; attempt++)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Nothing happens when the worker ends, so the last frame stays in the picture box.
        /// </summary>
        private void imageStreamWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        private void imageStreamWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Runs on the thread that called RunWorkerAsync, so when started from the UI thread
            // this is where the picture box may be set. The frame it replaces is released.
            Image previous = pictureBoxImage.Image;
            pictureBoxImage.Image = (Image)e.UserState;
            if (previous != null)
            {
                previous.Dispose();
            }
        }

        /// <summary>
        /// A null or non-Camera argument ends the worker at once without touching
        /// mjpegStreamingDone.
        /// </summary>
        private void imageStreamWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            Camera camera = e.Argument as Camera;
            if (camera == null)
            {
                return;
            }

            string streamUrl = string.Format("http://{0}:{1}/now.jpg?ds=vga?snap=spush0.5", camera.IpAddressStr, camera.HttpPort);
            // Only the error path sets this back to true, and only after the camera answers again.
            bool reconnect = true;
            mjpegStreamingDone = false;
            try
            {
                while (reconnect)
                {
                    reconnect = false;
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(streamUrl);
                    request.Credentials = new NetworkCredential("root", "<camera-password>");
                    request.Timeout = 5000;
                    HttpWebResponse response = null;
                    Encoding headerEncoding = Encoding.ASCII;
                    try
                    {
                        response = (HttpWebResponse)request.GetResponse();
                        Stream stream = response.GetResponseStream();
                        MemoryStream frame = null;
                        int frameLength = 0;
                        byte[] buffer = new byte[4096];
                        Regex contentLengthRegex = new Regex(ContentLenRegExPattern, RegexOptions.IgnoreCase);

                        // frame == null means the next read is a header block; otherwise the
                        // current frame body is completed.
                        while (!imageStreamWorker.CancellationPending)
                        {
                            if (frame == null)
                            {
                                // Read the part header and the start of the JPEG data that follows it.
                                byte[] header = new byte[500];
                                int headerBytesRead = 0;
                                // Read may return fewer bytes than asked, so it loops until all
                                // 500 are in. End of stream or cancellation ends the worker.
                                while (headerBytesRead < header.Length)
                                {
                                    int count = stream.Read(header, headerBytesRead, header.Length - headerBytesRead);
                                    if (count == 0 || imageStreamWorker.CancellationPending)
                                    {
                                        return;
                                    }
                                    headerBytesRead += count;
                                }

                                string headerText = headerEncoding.GetString(header);
                                // Without a Content-Length the whole 500-byte block is discarded
                                // and the next 500 bytes are read as a new header.
                                if (!contentLengthRegex.IsMatch(headerText))
                                {
                                    continue;
                                }
                                string contentLengthLine = contentLengthRegex.Match(headerText).Value;
                                // Takes the text from the first space, e.g. " 12345\r\n", which
                                // Trim turns into "12345". With no digits, Convert.ToInt32 gets an
                                // empty string, and its FormatException reaches the general catch
                                // below.
                                string lengthText = contentLengthLine.Substring(contentLengthLine.IndexOf(" "));
                                if (string.IsNullOrEmpty(lengthText))
                                {
                                    continue;
                                }
                                int contentLength = Convert.ToInt32(lengthText.Trim());
                                // A length under 200 bytes stops streaming entirely rather than
                                // skipping that part.
                                if (contentLength < 200 || imageStreamWorker.CancellationPending)
                                {
                                    return;
                                }

                                frameLength = contentLength;
                                int jpegStart = 0;
                                // The JPEG data begins at the first 0xFF byte, the start of the
                                // JPEG marker; ASCII header text has no such byte. With none in
                                // the block, break leaves the loop, and since reconnect is false
                                // the worker ends.
                                while (jpegStart < header.Length && header[jpegStart] != 255)
                                {
                                    jpegStart++;
                                }
                                if (jpegStart == header.Length)
                                {
                                    break;
                                }
                                if (imageStreamWorker.CancellationPending)
                                {
                                    return;
                                }

                                // The frame buffer grows only as data actually arrives.
                                frame = new MemoryStream();
                                // Keeps the header bytes that follow the marker. With the marker
                                // at 121 and a length of 5000, 379 bytes are copied here.
                                frame.Write(header, jpegStart, Math.Min(header.Length - jpegStart, frameLength));
                                if (imageStreamWorker.CancellationPending)
                                {
                                    return;
                                }
                                continue;
                            }

                            // Asks only for the missing bytes, at most 4096 at a time, so reading
                            // stops exactly at Content-Length. Continuing the example, 4621 bytes
                            // remain and are read as 4096, then 525.
                            while (frame.Length < frameLength)
                            {
                                if (imageStreamWorker.CancellationPending)
                                {
                                    return;
                                }
                                int count = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, frameLength - frame.Length));
                                if (count == 0)
                                {
                                    return;
                                }
                                frame.Write(buffer, 0, count);
                            }

                            if (imageStreamWorker.CancellationPending)
                            {
                                return;
                            }
                            frame.Position = 0;
                            // The MemoryStream is left open because an image made by
                            // Image.FromStream needs its stream for the image's lifetime.
                            // Undecodable data throws and reaches the general catch.
                            Image image = Image.FromStream(frame);
                            // ProgressChanged takes ownership of the image and disposes it when
                            // the next frame replaces it.
                            imageStreamWorker.ReportProgress(0, image);
                            frame = null;
                        }
                    }
                    catch (ThreadAbortException)
                    {
                    }
                    catch (Exception ex)
                    {
                        // Recognizes a 401 by the exception's message text. The box is shown from
                        // the worker thread, and with reconnect still false the worker then ends.
                        if (ex is WebException && ex.Message.IndexOf("401") >= 0 && ex.Message.IndexOf("Unauthorized", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            MessageBox.Show(string.Format("Not authorized to request image stream from {0}.{1}Please disable general protection in camera settings.", camera.Name, Environment.NewLine), "DraveRel Image Stream Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        }
                        else
                        {
                            global::DraveRel.Logger.WriteMessage("Image streaming error: " + ex.GetType() + ", " + ex.Message + Environment.NewLine + ex.StackTrace);

                            // Poll the camera for up to a minute before giving up.
                            DateTime waitStart = DateTime.Now;
                            bool cameraReachable = false;
                            bool timedOut = false;
                            // Checks every 2 seconds, about 30 times in the minute, and counts any
                            // non-null result of camera.GetOID("2.4") as reachable.
                            while (!cameraReachable && !timedOut)
                            {
                                Thread.Sleep(2000);
                                cameraReachable = camera.GetOID("2.4") != null;
                                timedOut = (DateTime.Now - waitStart).TotalMilliseconds >= 60000d;
                            }

                            if (cameraReachable)
                            {
                                // The outer loop then builds a new request once the finally below
                                // has closed the old response.
                                reconnect = true;
                            }
                            else
                            {
                                MessageBox.Show("Connection to camera " + camera.Name + " was lost and attempt to reconnect failed." + Environment.NewLine + "Please verify if the camera is still connected to the network.", "DraveRel Image Stream Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            }
                        }
                    }
                    finally
                    {
                        // Runs on every exit from the inner try, including the returns inside the
                        // read loop.
                        if (response != null)
                        {
                            response.Close();
                            response = null;
                        }
                    }
                }
            }
            finally
            {
                // Set after cancellation, end of stream or a failed reconnect, so
                // StopMJpegStreaming can stop waiting.
                mjpegStreamingDone = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The worker gets WorkerReportsProgress and WorkerSupportsCancellation below; without them
        /// ReportProgress and CancelAsync throw InvalidOperationException.
        /// </summary>
        private void InitializeComponent()
        {
            this.pictureBoxImage = new PictureBox();
            this.imageStreamWorker = new BackgroundWorker();
            ((ISupportInitialize)this.pictureBoxImage).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBoxImage
            // 
            this.pictureBoxImage.BackColor = Color.FromArgb(127, 127, 127);
            this.pictureBoxImage.Dock = DockStyle.Fill;
            this.pictureBoxImage.Location = new Point(0, 0);
            this.pictureBoxImage.Name = "pictureBoxImage";
            this.pictureBoxImage.Size = new Size(510, 479);
            this.pictureBoxImage.SizeMode = PictureBoxSizeMode.Zoom;
            this.pictureBoxImage.TabIndex = 0;
            this.pictureBoxImage.TabStop = false;
            // 
            // imageStreamWorker
            // 
            this.imageStreamWorker.WorkerReportsProgress = true;
            this.imageStreamWorker.WorkerSupportsCancellation = true;
            this.imageStreamWorker.DoWork += new DoWorkEventHandler(this.imageStreamWorker_DoWork);
            this.imageStreamWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.imageStreamWorker_RunWorkerCompleted);
            this.imageStreamWorker.ProgressChanged += new ProgressChangedEventHandler(this.imageStreamWorker_ProgressChanged);
            // 
            // UserControlMJpegStreaming
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.pictureBoxImage);
            this.Name = "UserControlMJpegStreaming";
            this.Size = new Size(510, 479);
            ((ISupportInitialize)this.pictureBoxImage).EndInit();
            this.ResumeLayout(false);
        }
    }
}
