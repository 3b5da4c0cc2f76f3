/*
 * Child window that polls a URL for conversion status and shows it until the job completes. Init
 * either shows the given info once or starts an async download. Each completed download is parsed
 * by ProgressInfoXml and passed to statusProc, which updates the text and bar; for READY and
 * RUNNING it restarts the five-second timer, whose tick downloads again. COMPLETE closes the
 * window, and the Closing handler cancels any other close.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Net;
using System.Windows.Threading;

namespace SimpleSmoothStreaming
{
    public partial class Progresser : ChildWindow
    {
        /// <summary>
        /// Public and updated by statusProc on every report; the Closing handler checks it, so only
        /// COMPLETE lets the window close.
        /// </summary>
        public TypeEnum.CONVERT_STATE progress_status = TypeEnum.CONVERT_STATE.READY;
        WebClient wc = null;

        string url = null;
        DispatcherTimer timer = null;
        ProgressInfo info = null;

        public Progresser(ProgressInfo info, string url)
        {
            progress_status = TypeEnum.CONVERT_STATE.READY;
            this.info=info;
            this.url = url;

            InitializeComponent();
            Init();
        }

        private void Init()
        {
            timer = new DispatcherTimer();
            // The five seconds run from the handling of one response to the next request, not at a
            // fixed rate, because the timer is stopped while a request is pending.
            timer.Interval = TimeSpan.FromSeconds(5);
            timer.Tick += new EventHandler(timer_Tick);
            this.Closing += new System.EventHandler<System.ComponentModel.CancelEventArgs>(Progresser_Closing);

            pecentText.Visibility = System.Windows.Visibility.Collapsed;
            Progress.Value = 0;
            // With no url the given info is shown once and no request is ever made: the timer
            // that statusProc starts for READY and RUNNING is stopped again.
            if (string.IsNullOrEmpty(url))
            {
                this.statusProc(this.info);
                timer.Stop();
            }
            else
            {
                wc = new WebClient();
                wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wc_DownloadStringCompleted);
                wc.DownloadStringAsync(new Uri(url, UriKind.Absolute));
            }
        }

        void timer_Tick(object sender, EventArgs e)
        {
            // The timer stays stopped while the request runs, so a slow answer is not asked for
            // again on the busy client. statusProc starts it again for READY and RUNNING.
            timer.Stop();
            wc.DownloadStringAsync(new Uri(url, UriKind.Absolute));
        }

        void wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // Stopped on every result, and only statusProc starts it again, so a failed request or
            // an ERROR state ends the polling.
            timer.Stop();

            if (e.Error == null)
            {
                if (pecentText.Visibility == System.Windows.Visibility.Collapsed)
                    pecentText.Visibility = System.Windows.Visibility.Visible;
                if (Progress.Visibility == System.Windows.Visibility.Collapsed)
                    Progress.Visibility = System.Windows.Visibility.Visible;
                ProgressInfoXml progressInfoXml = new ProgressInfoXml();
                ProgressInfo newInfo = progressInfoXml.ParseInfo(e.Result);

                this.statusProc(newInfo);
            }
            else
            {
                // Shows the inner exception's message when there is one, otherwise the outer one;
                // polling is not resumed after a failed request.
                Exception error = e.Error.InnerException ?? e.Error;
                InfoText.Text = "문제발생 :" + error.Message;
            }
        }

        private void statusProc(ProgressInfo info)
        {
            progress_status = info.Status;
            switch (progress_status)
            {
                case TypeEnum.CONVERT_STATE.READY:
                    InfoText.Text = "준비중";
                    pecentText.Text = info.Progress + "%";
                    Progress.Value = info.Progress;
                    timer.Start();
                 break;
                case TypeEnum.CONVERT_STATE.RUNNING:
                    InfoText.Text = "진행중";
                    pecentText.Text = info.Progress + "%";
                    Progress.Value = info.Progress;
                    timer.Start();
                    break;
                case TypeEnum.CONVERT_STATE.COMPLETE:
                    InfoText.Text = "완료";
                    pecentText.Text = info.Progress + "%";
                    Progress.Value = info.Progress;
                    // The close goes through because progress_status was set to COMPLETE above, so
                    // the Closing handler does not cancel it.
                    this.Close();
                    break;
                case TypeEnum.CONVERT_STATE.ERROR:
                    // ERROR leaves the timer stopped, so the window stays open showing the memo
                    // and makes no further requests. The Closing handler also keeps it from being
                    // closed.
                    InfoText.Text = "정보 :" + info.Memo;
                    pecentText.Text = info.Progress + "%";
                    Progress.Value = info.Progress;
                    break;
            }
        }

        void Progresser_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (progress_status != TypeEnum.CONVERT_STATE.COMPLETE)
                e.Cancel = true;
        }
    }
}
