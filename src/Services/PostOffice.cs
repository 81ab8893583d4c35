using System;
using System.Net;
using System.Threading;

namespace CloudDrive.Installer.Win.Services
{
    /// <summary>
    /// This one sends mail. A synchronization vehicle that ensures that there are no open requests when the launcher
    /// closes since even if async with fire and forget, we need to have enough time to actually send mail.
    /// </summary>
    public class PostOffice : IDisposable
    {
        private readonly AutoResetEvent _requestCompletedEvent;
        private int _openUploads;

        public PostOffice()
        {
            // This is a process-wide setting: no HTTP request in the process waits for a
            // 100-Continue reply before sending its body.
            ServicePointManager.Expect100Continue = false;

            _requestCompletedEvent = new AutoResetEvent(false);
        }

        public void Dispose()
        {
            // Each wake-up rechecks the count, because an auto-reset event can fold several
            // completions into one signal.
            while (_openUploads > 0)
            {
                // If no upload finishes within 5 seconds, Dispose returns with uploads still open
                // rather than wait forever.
                if (!WaitRequestCompletedEvent())
                {
                    break;
                }
            }
        }

        public void PostAsync(
            string url,
            string body,
            Action<WebHeaderCollection> applyExtraHeaders = null)
        {
            // Counted before its task is queued, so a Dispose right after this call waits for it.
            Interlocked.Increment(ref _openUploads);
            TaskEx.Run(() => Post(url, body, applyExtraHeaders));
        }

        private void Post(string url, string body, Action<WebHeaderCollection> applyExtraHeaders)
        {
            // The finally block releases the count even if the upload throws.
            try
            {
                using (var webClient = new WebClient())
                {
                    if (applyExtraHeaders != null)
                    {
                        applyExtraHeaders(webClient.Headers);
                    }

                    webClient.UploadString(new Uri(url), body);
                }
            }
            finally
            {
                Interlocked.Decrement(ref _openUploads);
                NotifyRequestCompletedListeners();
            }
        }

        private void NotifyRequestCompletedListeners()
        {
            _requestCompletedEvent.Set();
        }

        private bool WaitRequestCompletedEvent()
        {
            return _requestCompletedEvent.WaitOne(TimeSpan.FromSeconds(5));
        }
    }
}
