/*
 * Keeps the HTTP/2 settings and flow-control counts for one Http2Connection and drives its
 * outgoing side: the preface, opening streams and writing frames, passed either to the connection
 * or to a per-stream FrameTransport. The constructor calls Reset. SendPrefaceAsync must then run
 * to send the connection preface, a SETTINGS frame and a WINDOW_UPDATE, and to mark the session
 * ready. OpenStreamAsync replaces the transport for each new stream, and the data, flush and
 * expiry methods work through that current transport. Each write refreshes an inactivity deadline,
 * which EnsureNotExpiredAsync checks when a timeout is set.
 */
namespace CloudStorage
{
    using System;
    using System.Threading.Tasks;
    sealed class Http2Session
    {

        public FlowWindow GetLocalWindow()
        {
            return this.localWindow;
        }

        public FlowWindow GetRemoteWindow()
        {
            return this.remoteWindow;
        }

        public int GetActiveStreamCount()
        {
            // Reads the count straight from the connection, so it throws once Detach has cleared
            // it.
            return this.connection.fmv;
        }

        public int GetMaxFrameSize()
        {
            return this.maxFrameSize;
        }

        public int GetEnablePush()
        {
            return this.enablePush;
        }

        public int GetInitialWindowSize()
        {
            return this.initialWindowSize;
        }

        public int GetWindowLimit()
        {
            return this.windowLimit;
        }

        public int GetMaxFrameLimit()
        {
            return this.maxFrameLimit;
        }

        public string GetLastMessage()
        {
            return this.lastMessage;
        }

        public int GetTimeoutSeconds()
        {
            return this.timeoutSeconds;
        }

        public void SetMaxFrameSize(int c)
        {
            this.maxFrameSize = c;
        }

        public void SetEnablePush(int c)
        {
            this.enablePush = c;
        }

        public void SetMaxConcurrentStreams(int c)
        {
            this.maxConcurrentStreams = c;
        }

        public void SetInitialWindowSize(int c)
        {
            this.initialWindowSize = c;
        }

        public void SetWindowLimit(int c)
        {
            this.windowLimit = c;
        }

        public void SetMaxFrameLimit(int c)
        {
            this.maxFrameLimit = c;
        }


        public void SetHeaderTableSize(int c)
        {
            this.headerTableSize = c;
        }

        public void SetLastMessage(string c)
        {
            this.lastMessage = c;
        }

        public void SetTimeoutSeconds(int c)
        {
            this.timeoutSeconds = c;
        }

        public bool IsReady()
        {
            return this.ready;
        }

        private CloudStorage.Http2Connection connection = null;

        private FlowWindow localWindow = new FlowWindow();

        private FlowWindow remoteWindow = new FlowWindow();

        private FrameTransport transport = null;

        private bool ready = false;

        /// <summary>
        /// Client streams use odd ids: 1, then 3, 5 and so on, because OpenStreamAsync adds 2 each
        /// time.
        /// </summary>
        private int nextStreamId = 1;

        private int maxFrameSize = 4096;

        private int enablePush = 0;

        private int maxConcurrentStreams = 100;

        /// <summary>
        /// Sent in the preface both as a setting and as the window increment; Reset leaves this
        /// value unchanged.
        /// </summary>
        private int initialWindowSize = 2097152;

        private int windowLimit = 65535;

        private int maxFrameLimit = 16384;

        private int headerTableSize = 32768;

        /// <summary>
        /// Grows by initialWindowSize when the preface is sent: 65535 + 2097152 = 2162687 with the
        /// defaults.
        /// </summary>
        public int ConnectionWindow = 65535;

        public int ReceiveWindow = 65535;

        private string lastMessage = "";

        private int timeoutSeconds = 0;

        /// <summary>
        /// Each write sets this to Clock.D() plus timeoutSeconds * 1000; only EnsureNotExpiredAsync
        /// reads it.
        /// </summary>
        private long deadline = 0L;
        internal Http2Session(CloudStorage.Http2Connection c)
        {
            this.connection = c;
            this.Reset();
        }

        public void Detach()
        {
            this.connection = null;
        }

        /// <summary>
        /// Restores the defaults for the next use. initialWindowSize, maxFrameLimit, ReceiveWindow,
        /// lastMessage, timeoutSeconds and deadline keep their current values.
        /// </summary>
        public void Reset()
        {
            // Drops the stream transport, so SendDataAsync and FlushAsync need a new
            // OpenStreamAsync before they can run.
            this.transport = null;
            this.localWindow.x();
            this.remoteWindow.x();
            this.maxFrameSize = 4096;
            this.enablePush = 0;
            this.maxConcurrentStreams = 100;
            this.windowLimit = 65535;
            this.headerTableSize = 32768;
            this.ready = false;
            this.nextStreamId = 1;
            this.ConnectionWindow = 65535;
        }

        public async System.Threading.Tasks.Task SendPrefaceAsync()
        {
            // The fixed connection preface string goes out first, before any frame; the settings
            // frame below follows it on the same connection.
            await this.connection.E("PRI * HTTP/2.0\r\n\r\nSM\r\n\r\n");
            SettingsFrame2 settings = new SettingsFrame2();
            settings.U(this.maxConcurrentStreams);
            settings.B(this.initialWindowSize);
            await this.WriteAllAsync(settings.im());
            this.LogFrame("Send HTTP/2 Frame type is SettingsFrame(" + settings.@if().ToString() + ").", "HTTP2");
            WindowUpdateFrame update = new WindowUpdateFrame();
            update.ds(this.initialWindowSize);
            await this.WriteAllAsync(update.im());
            this.LogFrame("Send HTTP/2 Frame type is WindowUpdateFrame(" + update.@if().ToString() + ").", "HTTP2");
            // Adds the increment just announced, so the count tracks the window after the
            // WINDOW_UPDATE.
            this.ConnectionWindow = this.ConnectionWindow + this.initialWindowSize;
            // Set only after all three writes succeed; a failing write leaves it false.
            this.ready = true;
        }

        public async System.Threading.Tasks.Task OpenStreamAsync(NameValueList c, bool e)
        {
            // Each call replaces the previous transport, so only the newest stream can be reached
            // through this session.
            this.transport = new FrameTransport(this);
            this.transport.F(this.nextStreamId);
            await this.transport.D(c, e);
            // Advanced only after D completes; if D throws, the next call reuses the same id.
            this.nextStreamId = this.nextStreamId + 2;
        }

        public async System.Threading.Tasks.Task SendDataAsync(byte[] c, int e, int i, bool j)
        {
            // transport is used without a null check, so OpenStreamAsync must have run first; a
            // null J() skips the send.
            if (this.transport.J() != null)
            {
                await this.transport.F(c, e, i, j);
            }
        }

        public async System.Threading.Tasks.Task EnsureNotExpiredAsync()
        {
            if (this.timeoutSeconds > 0)
            {
                // Expiry needs a positive timeout, a clock past the deadline and a current
                // transport; otherwise nothing happens.
                if (Clock.D() > this.deadline && this.transport != null)
                {
                    await this.transport.y();
                }
            }
        }

        public async System.Threading.Tasks.Task FlushAsync()
        {
            if (this.transport.J() != null)
            {
                await this.transport.F();
            }
        }

        public void ResetState()
        {
            this.Reset();
        }

        public async System.Threading.Tasks.Task WaitForAckAsync()
        {
            await this.connection.jj();
        }

        public async System.Threading.Tasks.Task WriteFrameAsync(byte[] c, int e, bool i)
        {
            if (this.timeoutSeconds > 0)
            {
                // The product is computed in int, so it fits only for timeoutSeconds up to
                // 2147483. A value of 30 puts the deadline 30000 past Clock.D().
                this.deadline = Clock.D() + this.timeoutSeconds * 1000;
            }
            // Unlike SendDataAsync, a missing transport is tolerated here, and nothing is written.
            if (this.transport != null && this.transport.J() != null)
            {
                await this.transport.D(c, e, i);
            }
        }

        public async System.Threading.Tasks.Task WriteAllAsync(byte[] c)
        {
            if (this.timeoutSeconds > 0)
            {
                this.deadline = Clock.D() + this.timeoutSeconds * 1000;
            }
            // Writes the whole array from offset 0, with 1 as the final argument to the
            // connection's c.
            await this.WriteRawAsync(c, 0, c.Length, 1);
        }

        public async System.Threading.Tasks.Task WriteRawAsync(byte[] c, int e, int i, int j)
        {
            if (this.timeoutSeconds > 0)
            {
                this.deadline = Clock.D() + this.timeoutSeconds * 1000;
            }
            await this.connection.c(c, e, i, j);
        }

        public async System.Threading.Tasks.Task SendFrameAsync(int c, object e)
        {
            // Forwards to the connection without refreshing the deadline, unlike the write
            // methods.
            await this.connection.WriteResponseEvent(c, e);
        }
        /// <summary>
        /// Both logging helpers forward to the connection, so they need it still attached.
        /// </summary>
        public void LogInfo(string c, string e)
        {
            this.connection.V(c, e);
        }
        public void LogFrame(string c, string e)
        {
            this.connection.Q(c, e);
        }
    }
}
