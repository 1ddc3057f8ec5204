// Stand-in of the Silverlight host: Silverlight's asynchronous WebClient, built on HttpClient (so
// the machine's proxy setting reaches it), raising its events on the UI thread.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace System.Net
{
    public delegate void OpenReadCompletedEventHandler(object sender, OpenReadCompletedEventArgs e);
    public delegate void OpenWriteCompletedEventHandler(object sender, OpenWriteCompletedEventArgs e);
    public delegate void WriteStreamClosedEventHandler(object sender, WriteStreamClosedEventArgs e);
    public delegate void DownloadProgressChangedEventHandler(object sender, DownloadProgressChangedEventArgs e);

    /// <summary>
    /// These args have no Cancelled flag, unlike Silverlight's AsyncCompletedEventArgs, and reading
    /// Result after an error gives null here instead of throwing.
    /// </summary>
    public class OpenReadCompletedEventArgs : EventArgs
    {
        public Stream Result { get; internal set; }
        public Exception Error { get; internal set; }
    }

    public class OpenWriteCompletedEventArgs : EventArgs
    {
        public Stream Result { get; internal set; }
        public Exception Error { get; internal set; }
    }

    public class WriteStreamClosedEventArgs : EventArgs
    {
        public Exception Error { get; internal set; }
    }

    public class DownloadProgressChangedEventArgs : EventArgs
    {
        public int ProgressPercentage { get; internal set; }
    }

    public class WebClient
    {
        private CancellationTokenSource _cancel = new CancellationTokenSource();
        private bool _busy;

        public bool IsBusy
        {
            get { return _busy; }
        }

        public event OpenReadCompletedEventHandler OpenReadCompleted;
        public event OpenWriteCompletedEventHandler OpenWriteCompleted;
        public event WriteStreamClosedEventHandler WriteStreamClosed;
        public event DownloadProgressChangedEventHandler DownloadProgressChanged;

        /// <summary>
        /// A cancelled request reaches OpenReadCompleted only as the exception caught into Error;
        /// Silverlight reports it through the Cancelled flag instead.
        /// </summary>
        public void CancelAsync()
        {
            _cancel.Cancel();
        }

        /// <summary>
        /// GETs the address; the body arrives in OpenReadCompleted as a stream at position 0.
        /// </summary>
        public void OpenReadAsync(Uri address)
        {
            // A call made while IsBusy is true starts a second request here, whereas Silverlight's
            // WebClient throws NotSupportedException.
            _busy = true;
            Dispatcher dispatcher = Deployment.Current.Dispatcher;
            CancellationToken token = _cancel.Token;
            Task.Run(async delegate
            {
                OpenReadCompletedEventArgs args = new OpenReadCompletedEventArgs();
                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        using (HttpResponseMessage response = await client.GetAsync(address, HttpCompletionOption.ResponseHeadersRead, token))
                        {
                            if (!response.IsSuccessStatusCode)
                            {
                                throw new WebException("The remote server returned an error: " + (int)response.StatusCode + ".");
                            }
                            long total = response.Content.Headers.ContentLength ?? -1;
                            Stream body = await response.Content.ReadAsStreamAsync(token);
                            MemoryStream result = new MemoryStream();
                            byte[] buffer = new byte[4096];
                            int read;
                            while ((read = await body.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                            {
                                result.Write(buffer, 0, read);
                                DownloadProgressChangedEventArgs progress = new DownloadProgressChangedEventArgs();
                                progress.ProgressPercentage = total > 0 ? (int)(result.Length * 100 / total) : 0;
                                dispatcher.BeginInvoke(delegate
                                {
                                    if (DownloadProgressChanged != null)
                                    {
                                        DownloadProgressChanged(this, progress);
                                    }
                                });
                            }
                            result.Position = 0;
                            args.Result = result;
                        }
                    }
                }
                catch (Exception ex)
                {
                    args.Error = ex;
                }
                dispatcher.BeginInvoke(delegate
                {
                    _busy = false;
                    if (OpenReadCompleted != null)
                    {
                        OpenReadCompleted(this, args);
                    }
                });
            });
        }

        /// <summary>
        /// Hands the caller a stream; closing it POSTs what was written and then raises WriteStreamClosed.
        /// </summary>
        public void OpenWriteAsync(Uri address)
        {
            _busy = true;
            Dispatcher dispatcher = Deployment.Current.Dispatcher;
            UploadStream stream = new UploadStream(this, address);
            dispatcher.BeginInvoke(delegate
            {
                if (OpenWriteCompleted != null)
                {
                    OpenWriteCompletedEventArgs args = new OpenWriteCompletedEventArgs();
                    args.Result = stream;
                    OpenWriteCompleted(this, args);
                }
            });
        }

        internal void Send(Uri address, byte[] body)
        {
            Dispatcher dispatcher = Deployment.Current.Dispatcher;
            Task.Run(async delegate
            {
                WriteStreamClosedEventArgs args = new WriteStreamClosedEventArgs();
                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        using (HttpResponseMessage response = await client.PostAsync(address, new ByteArrayContent(body)))
                        {
                            response.EnsureSuccessStatusCode();
                        }
                    }
                }
                catch (Exception ex)
                {
                    args.Error = ex;
                }
                dispatcher.BeginInvoke(delegate
                {
                    _busy = false;
                    if (WriteStreamClosed != null)
                    {
                        WriteStreamClosed(this, args);
                    }
                });
            });
        }

        private class UploadStream : MemoryStream
        {
            private WebClient _client;
            private Uri _address;
            private bool _sent;

            internal UploadStream(WebClient client, Uri address)
            {
                _client = client;
                _address = address;
            }

            protected override void Dispose(bool disposing)
            {
                if (!_sent)
                {
                    _sent = true;
                    _client.Send(_address, ToArray());
                }
                base.Dispose(disposing);
            }
        }
    }
}
