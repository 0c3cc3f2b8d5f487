/*
 * Stream reads that stop waiting early, either on a caller's stop handle or on a millisecond
 * timeout, and report -1 or null instead of blocking.
 */
using System;
using System.IO;
using System.Threading;

namespace radika
{
    internal static class Extensions
    {
        public static int Read(this Stream st, byte[] buffer, int offset, int count, WaitHandle stop)
        {
            if (stop == null)
            {
                throw new ArgumentNullException("stop");
            }
            var r = st.BeginRead(buffer, offset, count, null, null);
            // If stop is signalled first, or at the same time as the read, WaitAny returns 0 and
            // -1 comes back without EndRead being called.
            int index = WaitHandle.WaitAny(new[] { stop, r.AsyncWaitHandle });
            if (index == 1)
            {
                return st.EndRead(r);
            }
            return -1;
        }
        /// <summary>
        /// Returns -1 when the read has not finished within timeout milliseconds; the stream is then closed.
        /// </summary>
        public static int Read(this Stream st, byte[] buffer, int offset, int count, int timeout)
        {
            var r = st.BeginRead(buffer, offset, count, null, null);
            // On timeout WaitAny returns WaitHandle.WaitTimeout rather than 0.
            int index = WaitHandle.WaitAny(new[] { r.AsyncWaitHandle }, timeout);
            if (index == 0)
            {
                return st.EndRead(r);
            }
            // Closing the stream aborts the pending read; EndRead then completes it, and the
            // errors that the close causes are swallowed.
            st.Close();
            try
            {
                st.EndRead(r);
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            return -1;
        }
        public static string ReadToEnd(this StreamReader st, int timeout)
        {
            string str = null;
            var r = new ThreadStart(() =>
            {
                try
                {
                    str = st.ReadToEnd();
                }
                catch (IOException) { }
            }).BeginInvoke(null, null);
            // When the timeout passes first, str may still be null while the delegate keeps
            // running; an IOException also yields null.
            r.AsyncWaitHandle.WaitOne(timeout);
            return str;
        }
    }
}
