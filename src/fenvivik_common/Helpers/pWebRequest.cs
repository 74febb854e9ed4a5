/*
 * Runs one HTTP GET. It creates the request and reads the response in 16 KB chunks into the stream
 * from OpenOutput. On success the stream goes to Complete; on failure it is disposed and Discard
 * is called, and subclasses override these three hooks to choose the destination. Started fires
 * before the response is awaited, DownloadProgress after every chunk, and Finished at the end
 * unless Abort has set the flag, which is read between chunks.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace fenvivik_common.Helpers
{
    public delegate void RequestStartHandler(pWebRequest request);

    public delegate void RequestUpdateHandler(pWebRequest request, long current, long total);

    public delegate void RequestCompleteHandler(pWebRequest request, Exception e);

    /// <summary>
    /// An HTTP GET whose response is kept in memory. Perform runs it on a pool thread; Finished
    /// gets the exception when it failed, and an aborted request raises nothing.
    /// </summary>
    public class pWebRequest
    {
        public readonly string Url;
        public int Timeout = 30000;
        public byte[] ResponseData;

        public event RequestStartHandler Started;
        public event RequestUpdateHandler DownloadProgress;
        public event RequestCompleteHandler Finished;

        private volatile bool aborted;
        private HttpWebRequest request;

        public pWebRequest(string url, params object[] args)
        {
            // The url is treated as a format string only when args are given, e.g. ("x?id={0}", 5)
            // gives "x?id=5"; without args, braces stay literal.
            Url = args != null && args.Length > 0 ? string.Format(url, args) : url;
        }

        public string ResponseString => ResponseData == null ? null : Encoding.UTF8.GetString(ResponseData);

        public void Perform()
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    // Exceptions are swallowed here, so on this path the error reaches callers
                    // only through Finished.
                    BlockingPerform();
                }
                catch { }
            });
        }

        /// <summary>
        /// Runs the request on this thread and throws what made it fail.
        /// </summary>
        public void BlockingPerform()
        {
            Exception error = null;

            try
            {
                request = (HttpWebRequest)WebRequest.Create(Url);
                request.Timeout = Timeout;
                // Timeout, in ms, bounds both the wait for the response and each read.
                request.ReadWriteTimeout = Timeout;
                if (request.RequestUri.IsLoopback)
                    request.Proxy = null;

                Started?.Invoke(this);

                using (WebResponse response = request.GetResponse())
                using (Stream input = response.GetResponseStream())
                {
                    Stream output = OpenOutput();
                    try
                    {
                        // ContentLength is -1 when the server sends no length, so listeners can
                        // receive total = -1.
                        long total = response.ContentLength, current = 0;
                        byte[] buffer = new byte[16384];
                        int read;
                        while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            if (aborted)
                                throw new WebException("aborted", WebExceptionStatus.RequestCanceled);
                            output.Write(buffer, 0, read);
                            current += read;
                            DownloadProgress?.Invoke(this, current, total);
                        }
                    }
                    catch
                    {
                        // Output is closed before Discard so that a file behind it can be deleted;
                        // the error then goes on to the outer catch.
                        output.Dispose();
                        Discard();
                        throw;
                    }
                    Complete(output);
                }
            }
            catch (Exception e)
            {
                error = e;
            }

            // The abort flag is tested here rather than the exception type, so any failure after
            // Abort stays silent, though it is still thrown.
            if (!aborted)
                Finished?.Invoke(this, error);

            if (error != null)
                throw error;
        }

        public void Abort()
        {
            aborted = true;
            try
            {
                // Abort makes a pending GetResponse or Read throw; before BlockingPerform has
                // created the request, only the flag is set.
                request?.Abort();
            }
            catch { }
        }

        protected virtual Stream OpenOutput() => new MemoryStream();

        protected virtual void Complete(Stream output)
        {
            // The cast requires OpenOutput's MemoryStream, so a subclass that overrides OpenOutput
            // must override Complete too.
            ResponseData = ((MemoryStream)output).ToArray();
            output.Dispose();
        }

        protected virtual void Discard()
        {
        }
    }
}
