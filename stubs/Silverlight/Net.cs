// 替身（stand-in）：Silverlight 的 WebClient——相对地址按应用来源地址解析，经框架的 HttpClient（遵循 http_proxy）或 file: 读取，完成事件在 UI 线程引发。
using System;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace System.Net
{
    /// <summary>后台取文本：请求计入调度器的在途数，完成回调在 UI 线程执行。</summary>
    internal static class HttpTransport
    {
        private static readonly HttpClient _client = new HttpClient();

        internal static Uri Resolve(Uri address)
        {
            if (address.IsAbsoluteUri)
            {
                return address;
            }
            if (Plugin.Source == null)
            {
                throw new InvalidOperationException("相对地址需要应用的来源地址：" + address);
            }
            return new Uri(Plugin.Source, address);
        }

        /// <summary>done(text, error, cancelled)；失败（如 404）时 error 为 WebException，Data["status"] 为状态码。</summary>
        internal static void GetString(Uri address, CancellationToken token, Action<string, Exception, bool> done)
        {
            Uri uri = Resolve(address);
            Dispatcher dispatcher = Deployment.Current.Dispatcher;
            dispatcher.BeginRequest();
            Task.Run(async delegate
            {
                string text = null;
                Exception error = null;
                bool cancelled = false;
                try
                {
                    if (uri.IsFile)
                    {
                        text = File.ReadAllText(uri.LocalPath);
                    }
                    else
                    {
                        using (HttpResponseMessage response = await _client.GetAsync(uri, token).ConfigureAwait(false))
                        {
                            if (response.IsSuccessStatusCode)
                            {
                                text = await response.Content.ReadAsStringAsync(token).ConfigureAwait(false);
                            }
                            else
                            {
                                error = new WebException("The remote server returned an error: " + response.StatusCode + ".");
                                error.Data["status"] = (int)response.StatusCode;
                            }
                        }
                    }
                }
                catch (OperationCanceledException) when (token.IsCancellationRequested)
                {
                    cancelled = true;
                }
                catch (Exception ex)
                {
                    error = new WebException(ex.Message, ex);
                }
                if (token.IsCancellationRequested)
                {
                    cancelled = true;
                }
                dispatcher.EndRequest(delegate { done(text, cancelled ? null : error, cancelled); });
            });
        }
    }

    public delegate void DownloadStringCompletedEventHandler(object sender, DownloadStringCompletedEventArgs e);

    /// <summary>出错或已取消时读取 Result 会抛出。</summary>
    public class DownloadStringCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly string _result;

        internal DownloadStringCompletedEventArgs(string result, Exception error, bool cancelled)
            : base(error, cancelled, null)
        {
            _result = result;
        }

        public string Result
        {
            get
            {
                RaiseExceptionIfNecessary();
                return _result;
            }
        }
    }

    public class WebClient
    {
        private CancellationTokenSource _cancel;

        public event DownloadStringCompletedEventHandler DownloadStringCompleted;

        /// <summary>
        /// Only this one-argument form exists here, so the completion event's UserState is always
        /// null. Silverlight's WebClient also has DownloadStringAsync(Uri, object) and members such
        /// as BaseAddress, Encoding, IsBusy and OpenReadAsync, which this stub leaves out.
        /// </summary>
        public void DownloadStringAsync(Uri address)
        {
            if (address == null)
            {
                throw new ArgumentNullException("address");
            }
            if (_cancel != null)
            {
                throw new NotSupportedException("WebClient does not support concurrent I/O operations.");
            }
            CancellationTokenSource cancel = new CancellationTokenSource();
            _cancel = cancel;
            HttpTransport.GetString(address, cancel.Token, delegate (string text, Exception error, bool cancelled)
            {
                if (_cancel == cancel)
                {
                    _cancel = null;
                }
                cancel.Dispose();
                if (DownloadStringCompleted != null)
                {
                    DownloadStringCompleted(this, new DownloadStringCompletedEventArgs(text, error, cancelled));
                }
            });
        }

        /// <summary>取消进行中的请求：完成事件仍会引发，Cancelled 为 true。</summary>
        public void CancelAsync()
        {
            CancellationTokenSource cancel = _cancel;
            if (cancel != null)
            {
                _cancel = null;
                cancel.Cancel();
            }
        }
    }
}
