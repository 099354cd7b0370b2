/*
 * Sends statistics requests to the DAC address held in util: a start record (TQD), records built
 * by the caller during playback, and an end record (TC) with the seconds counted since the start.
 * DACTQD resets a one-second DispatcherTimer that counts _staySeconds, and DACTC reports that
 * count and stops the timer. The three requests share one completion handler and one Cancel.
 * Starting any request, or the completion of any, cancels whichever of the three is still pending.
 */
using System;
using System.Net;
using System.Windows.Threading;
using System.Windows.Browser;

namespace valvotec.sl.client.Factory
{
    /// <summary>
    /// DAC 数据统计工厂类
    /// </summary>
    public class DACFactory
    {
        /// <summary>
        /// DAC播放时间
        /// </summary>
        int _staySeconds = 0;

        /// <summary>
        /// DAC timer
        /// </summary>
        private DispatcherTimer _timer;

        private WebClient _clientQD;

        private WebClient _clientPlaying;

        private WebClient _clientTC;

        /// <summary>
        /// 构造函数
        /// </summary>
        public DACFactory()
        {
        }

        public void Cancel()
        {
            if (_clientQD != null)
            {
                _clientQD.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(client_DownloadStringCompleted);
                _clientQD.CancelAsync();
                _clientQD = null;
            }

            if (_clientPlaying != null)
            {
                _clientPlaying.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(client_DownloadStringCompleted);
                _clientPlaying.CancelAsync();
                _clientPlaying = null;
            }

            if (_clientTC != null)
            {
                _clientTC.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(client_DownloadStringCompleted);
                _clientTC.CancelAsync();
                _clientTC = null;
            }
        }

        /// <summary>
        /// 启到播放DAC
        /// </summary>
        public void DACTQD()
        {
            // Called before util._guid is read into the start record.
            util.ReadOrWritePCGUID();

            Cancel();

            _clientQD = new WebClient();

            // The query string is passed through util.Encode with the "valvotec" key before being
            // appended to the DAC URL.
            string logurl = util.Encode("logname=TQD&uid=" + util._guid + "&sendtime=" + DateTime.Now.ToString(), "valvotec");

            // 再次调用时先停掉上一个计时器，并从零重新计数。
            if (_timer != null)
                _timer.Stop();
            // Counting restarts at zero, so the staytime sent by DACTC covers the time since the
            // latest DACTQD; for example, 90 ticks later it reports staytime=90.
            _staySeconds = 0;
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromSeconds(1);
            _timer.Tick += new EventHandler(timer_Tick);
            _timer.Start();

            _clientQD.DownloadStringAsync(new Uri(valvotec.sl.client.util._DACUrl + logurl, UriKind.RelativeOrAbsolute));
            _clientQD.DownloadStringCompleted += new DownloadStringCompletedEventHandler(client_DownloadStringCompleted);
        }

        /// <summary>
        /// 播放中DAC
        /// </summary>
        /// <param name="strContent"></param>
        public void DACPlaying(string strContent)
        {
            // Cancel clears all three clients, so this also drops any pending start or end
            // request.
            Cancel();

            _clientPlaying = new WebClient();
            _clientPlaying.DownloadStringCompleted += new DownloadStringCompletedEventHandler(client_DownloadStringCompleted);
            _clientPlaying.DownloadStringAsync(new Uri(valvotec.sl.client.util._DACUrl + strContent, UriKind.RelativeOrAbsolute));
        }

        /// <summary>
        /// 发起结算DAC
        /// </summary>
        public void DACTC()
        {
            // Built before the timer stops, so it carries the count reached at this call; before
            // any DACTQD it sends staytime=0.
            string logurl = util.Encode("logname=TC&uid=" + util._guid + "&staytime=" + _staySeconds, "valvotec");

            Cancel();

            // 停留时间已上报，计时到此为止。
            if (_timer != null)
                _timer.Stop();

            _clientTC = new WebClient();
            _clientTC.DownloadStringAsync(new Uri(valvotec.sl.client.util._DACUrl + logurl, UriKind.RelativeOrAbsolute));
            _clientTC.DownloadStringCompleted += new DownloadStringCompletedEventHandler(client_DownloadStringCompleted);
        }

        /// <summary>
        /// 只在请求失败时记录 e.Error。
        /// </summary>
        void client_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                    Log.LogManager.Ins.Log("DAC Error:" + e.Error);
            }
            catch (Exception exc)
            {
                Log.LogManager.Ins.DebugLog(exc.Message);
            }
            finally
            {
                // Cancel clears every client, not only the sender, so one completion also aborts
                // any other DAC request still pending.
                Cancel();
            }
        }

        void timer_Tick(object sender, EventArgs e)
        {
            // Each tick adds one second of stay time.
            _staySeconds++;
            _timer.Start();
        }
    }
}
