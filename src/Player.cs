/*
 * Implements a browser-hosted Smooth Streaming player control whose video, ads, thumbnails, share
 * links, watermark and related-video list all come from one info XML fetched with WebClient.
 * Loading runs from the constructor into LoadConfiguration and then initMovieInfo, which resets
 * per-video state and starts the download. wc_DownloadStringCompleted then checks the conversion
 * status and, once it is complete, ContentBinding fills each part from the same XML string. The
 * first play press runs the pre-roll ads through playAd, which plays each matching ad once before
 * starting the main video, and the end of the video runs the post-roll the same way. A per-frame
 * Rendering handler keeps the timeline and clock current and saves the position to a cookie that
 * continuePlayCheck reads back to resume, while page script drives the player through the
 * ScriptableMember methods registered under the name Control.
 */
namespace SimpleSmoothStreaming
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;
    using System.Windows.Shapes;
    using Microsoft.Web.Media.SmoothStreaming;
    using System.Windows.Browser;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Threading;
    using System.Net;
    using System.Xml.Linq;
    using System.Diagnostics;
    using System.Collections.ObjectModel;
    using ControlLibrary;


    /// <summary>
    /// SmoothStreaming 재생 클래스
    /// </summary>
    [ScriptableType]
    public partial class Player : UserControl
    {
        #region Advertisement
        // 광고 구분
        // 0 : 재생전광고
        // 1 : 재생후광고
        private void InitAdManager()
        {
            // Ad playback chains on these events: a finished or failed ad movie and each tick of
            // the image timer all call playAd again with the current phase, so the next queued ad
            // for that phase plays, or the main flow resumes when none remain.
            AdSmoothPlayer.MediaOpened += new System.Windows.RoutedEventHandler(AdSmoothPlayer_MediaOpened);
            AdSmoothPlayer.MediaEnded += new RoutedEventHandler(AdSmoothPlayer_MediaEnded);
            AdSmoothPlayer.MediaFailed += new System.EventHandler<ExceptionRoutedEventArgs>(AdSmoothPlayer_MediaFailed);
            adTimer.Tick += new EventHandler(adTimer_Tick);
        }
        /// <summary>
        /// Single timer that decides how long an image ad stays up; playAd stops it on every entry
        /// and restarts it with the next image ad's interval.
        /// </summary>
        DispatcherTimer adTimer = new DispatcherTimer();
        /// <summary>
        /// True while an image or movie ad is on screen; PlayPauseButton_Click refuses to play and
        /// Grid_MouseMove keeps the thumbnail strip hidden while it is set.
        /// </summary>
        bool _bAdPlaying = false;
        /// <summary>
        /// Which ad phase is running: None means no pre-roll has been started since the last
        /// initMovieInfo, which PlayPauseButton_Click uses to divert the first play press into the
        /// Begin ads.
        /// </summary>
        TypeEnum.PositionType _currentPositionType = TypeEnum.PositionType.None;

        void adTimer_Tick(object sender, EventArgs e)
        {
            // Image ad time is up; move on to the next ad of the same phase.
            playAd(_currentPositionType);
        }

        // smoothplayer 광고!
        private void AdSmoothPlayer_ManifestReady(object sender, EventArgs e)
        {
        }

        private void AdSmoothPlayer_MediaOpened(object sender, EventArgs e)
        {

        }

        private void AdSmoothPlayer_MediaEnded(object sender, EventArgs e)
        {
            switch (_currentPositionType)
            {
                case TypeEnum.PositionType.Begin:
                    break;
                case TypeEnum.PositionType.End:
                    break;
            }

            // A movie ad ended, so ask for the next one of the same phase; when none is left,
            // playAd starts the main video or shows the end screen.
            playAd(_currentPositionType);
        }

        private void AdSmoothPlayer_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            // A failed ad movie is skipped the same way as a finished one, so the phase still
            // moves on to the next ad.
            playAd(_currentPositionType);
        }
        /// <summary>
        /// XML 에서 값을 읽고 광고후 재생에 필요한 리소스를
        /// 미리 세팅 해준다
        /// </summary>
        private void initAdResouce()
        {
            if (_adList != null)
            {

            }
        }

        /// <summary>
        /// Plays the first queued ad whose Position matches posType and removes it from _adList, so
        /// repeated calls walk through the ads of that phase in XML order and each plays once. When
        /// no ad matches, the phase is over: Begin starts the main video, and End shows the
        /// related-video list if there is one.
        /// </summary>
        private void playAd(TypeEnum.PositionType posType)
        {
            // Stop any running image-ad countdown first so an old tick cannot fire after the phase
            // moves on.
            if (adTimer.IsEnabled)
            {
                adTimer.Stop();
            }

            // Remember the phase so the timer and ad-player callbacks call back with the same
            // value.
            _currentPositionType = posType;
            // Hide both ad surfaces; only the branch chosen below makes one visible again.
            AdImage.Visibility = Visibility.Collapsed;
            AdSmoothPlayer.Visibility = Visibility.Collapsed;

            bool bAdFound = false;
            if (_adList != null)
            {
                foreach (AdList ad in _adList)
                {
                    if (ad.Position == posType)
                    {
                        // 광고가 재생되면.
                        switch (ad.AdType)
                        {
                            case TypeEnum.AdType.Image:
                                // Image ad: it stays up for Interval seconds, after which
                                // adTimer_Tick fetches the next ad.
                                AdImage.Source = new BitmapImage(new Uri(ad.Path, UriKind.Relative));
                                AdImage.Visibility = Visibility.Visible;

                                // Interval is in seconds; for example 5 becomes 5000 ms.
                                adTimer.Interval = TimeSpan.FromMilliseconds(ad.Interval * 1000);
                                adTimer.Start();

                                _bAdPlaying = true;
                                break;
                            case TypeEnum.AdType.Movie:
                                // Movie ad: the ad player's MediaEnded or MediaFailed event leads
                                // to the next ad, so no timer is started.
                                AdSmoothPlayer.SmoothStreamingSource = new Uri(ad.Path, UriKind.Absolute);
                                AdSmoothPlayer.Visibility = Visibility.Visible;
                                _bAdPlaying = true;
                                break;
                        }
                        // Dropping the entry is what advances the queue; the break right after it
                        // leaves the loop before the enumerator would see the changed list.
                        _adList.Remove(ad);
                        bAdFound = true;
                        break;
                    }
                }
            }

            // 재생할 광고가 없으면.
            if (!bAdFound)
            {
                // No ad is left for this phase, so play presses and the thumbnail strip are
                // allowed again.
                _bAdPlaying = false;
                switch (_currentPositionType)
                {
                    case TypeEnum.PositionType.Begin:
                        // 영상 재생후 광고및 플레이버튼
                        AdImage.Visibility = Visibility.Collapsed;
                        AdSmoothPlayer.Visibility = Visibility.Collapsed;
                        // The toggle is checked before calling the click handler, which reads
                        // IsChecked to choose Play or Pause; with _currentPositionType now Begin,
                        // the handler skips the ad branch and plays the main video.
                        playPauseButton.IsChecked = true;
                        PlayPauseButton_Click(null, null);
                        break;
                    case TypeEnum.PositionType.End:
                        // 영상 재생후 꽁고및 그룹리스트 최종화면
                        if (_groupPlayList.Count > 0)
                        {
                            // Show the related-video carousel only when the XML listed group
                            // movies; flowControl_LayoutUpdated then centers its selection once.
                            groupFlowControl.Visibility = Visibility.Visible;
                        }
                        break;
                }
            }
        }

        #endregion

        #region Main play

        String DOMAIN = null;

        /// <summary>
        /// Set while CompositionTarget_Rendering moves the slider so TimelineSlider_ValueChanged
        /// can tell its own updates from user seeks.
        /// </summary>
        private bool duringTickEvent = false;

        /// <summary>
        /// Set by HorizontalThumb_DragStarted when the video was running and was paused for the
        /// drag, so DragCompleted knows to resume it.
        /// </summary>
        private bool playVideoWhenSliderDragIsOver = false;

        private bool manifestChanged = true;
        bool manifestLoad = true;

        ulong highRate = 200000;

        #region MouseMove Object
        /// <summary>
        /// 마우스 체크 Timer
        /// </summary>
        DispatcherTimer mouseMoveTimer = new DispatcherTimer();
        /// <summary>
        /// Counts one-second mouseMoveTimer ticks since the last mouse or key input; three ticks
        /// hide the full-screen controls.
        /// </summary>
        private int iMouseMoveTime = 0;

        DispatcherTimer thumMouseMoveTimer = new DispatcherTimer();
        /// <summary>
        /// Same kind of counter for the thumbnail strip over the video area.
        /// </summary>
        private int iThumMouseMoveTime = 0;
        #endregion

        /// <summary>
        /// XML 경로
        /// </summary>
        string _InfoXmlPath = "";
        /// <summary>
        /// Progress, view-log and download-log URLs come from ContentUrlInfo; setContentUrl only
        /// overwrites those present, so missing elements keep earlier values.
        /// </summary>
        string PROGRESS_URI = null;
        /// <summary>
        /// _isStartPlay asks for playback to begin as soon as the media opens; _isMediaOpen is set
        /// in SmoothPlayer_MediaOpened and cleared when a new source is requested.
        /// </summary>
        bool _isStartPlay = false;
        bool _isMediaOpen = false;
        /// <summary>
        /// Cleared on the first switch to Playing after each load, so the view-log request is sent
        /// once per video.
        /// </summary>
        bool _isFistPlayAction = true;
        string VIEWLOG_URI = null;
        string DOWNLOG_URI = null;
        /// <summary>
        /// Value placed into the {0} slot of _InfoXmlPath when the info XML is requested.
        /// </summary>
        string _currMediaSource = string.Empty;
        /// <summary>
        /// Conversion progress window shown by stautsCheck while the content is not ready.
        /// </summary>
        Progresser _progresser = null;

        #endregion

        #region Extenal Call

        /// <summary>
        /// 시작 포지션 (quary 에서 사용)
        /// </summary>
        int iStartPosition = 0;

        /// <summary>
        /// Script entry point: if the media is already open, playback starts now; otherwise the
        /// flag lets SmoothPlayer_MediaOpened start it.
        /// </summary>
        [ScriptableMemberAttribute]
        public void StartPlay()
        {
            _isStartPlay = true;
            if (_isMediaOpen)
            {
                BigPlayButton_Click(null, null);
            }
        }

        /// <summary>
        /// Pauses only from Playing; other states are left as they are.
        /// </summary>
        [ScriptableMemberAttribute]
        public void PlayerPause()
        {
            if (SmoothPlayer.CurrentState == SmoothStreamingMediaElementState.Playing)
            {
                SmoothPlayer.Pause();
            }
        }

        /// <summary>
        /// Reports Closed until MediaOpened has fired for the current source, then the element's
        /// current state name.
        /// </summary>
        [ScriptableMemberAttribute]
        public string PlayerState()
        {
            var curr = SmoothStreamingMediaElementState.Closed;
            if (_isMediaOpen)
            {
                curr = SmoothPlayer.CurrentState;
            }
            return curr.ToString();
        }
        /// <summary>
        /// 소스변경 - 재생의 Switch
        /// </summary>
        /// <param name="newMediaSource"></param>
        [ScriptableMemberAttribute]
        public void ChangeSource(string newMediaSource, string autoPlay)
        {
            // Switches to another video: the new value fills the {0} slot of _InfoXmlPath, and
            // initMovieInfo reloads everything.
            _currMediaSource = newMediaSource;
            _isMediaOpen = false;
            bigPlayButton.Visibility = Visibility.Collapsed;

            // The Closed handler is removed before closing, because progresser_Closed would
            // otherwise call initMovieInfo a second time.
            if (_progresser != null)
            {
                _progresser.Closed -= new EventHandler(progresser_Closed);
                _progresser.progress_status = TypeEnum.CONVERT_STATE.COMPLETE;
                _progresser.Close();
            }

            // autoPlay must be exactly "true" to start playback; any other non-empty text turns it
            // off, and an empty or null value keeps the current setting.
            if (!string.IsNullOrEmpty(autoPlay))
            {
                if (autoPlay == "true") _isStartPlay = true;
                else _isStartPlay = false;
            }
            initMovieInfo();
        }


        /// <summary>
        /// Whole seconds of the current position, or 0 before the media has opened.
        /// </summary>
        [ScriptableMemberAttribute]
        public int GetPlayerPosition()
        {
            if (_isMediaOpen)
            {
                return (int)SmoothPlayer.Position.TotalSeconds;
            }
            return 0;
        }

        /// <summary>
        /// While playing, this seeks directly; otherwise the position is stored and
        /// PlayPauseButton_Click applies it right after Play when StartPlay starts playback.
        /// </summary>
        [ScriptableMemberAttribute]
        public void SetPlayerPosition(int position)
        {
            if (SmoothPlayer.CurrentState == SmoothStreamingMediaElementState.Playing)
            {
                SmoothPlayer.Position = new TimeSpan(0, 0, position);
            }
            else
            {
                iStartPosition = position;
                StartPlay();
            }
        }


        #endregion

        #region Local varibles
        TypeEnum.PlayMode _playMode = TypeEnum.PlayMode.None;

        String _twiterUrl = null;
        String _faceBookUrl = null;
        String _metoDayUrl = null;
        String _qrCodeImageUrl = null;
        String _mvpKey = null;
        #endregion

        #region Group
        /// <summary>
        /// Related videos read from GroupMovie elements; null until createGroupPlayList runs for
        /// the current load.
        /// </summary>
        ObservableCollection<PlayList> _groupPlayList = null;
        #endregion

        #region Advertisement
        // 광고 구분
        // 0 : 재생전광고
        // 1 : 재생후광고
        List<AdList> _adList = null;
        #endregion

        #region Construct
        public Player(IDictionary<String, String> initParams)
        {
            // Named controls must exist before LoadConfiguration, because initMovieInfo clears and
            // sets them right away.
            InitializeComponent();

            this.LoadConfiguration(initParams);

            // Register the Javascript functions
            HtmlPage.RegisterScriptableObject("Control", this);

            // The media source itself is only set later, in createMovie, from the download
            // callback.
            SmoothPlayer.MediaOpened += new RoutedEventHandler(SmoothPlayer_MediaOpened);
            SmoothPlayer.MediaEnded += new RoutedEventHandler(SmoothPlayer_MediaEnded);
            SmoothPlayer.MediaFailed += new EventHandler<ExceptionRoutedEventArgs>(SmoothPlayer_MediaFailed);
            SmoothPlayer.CurrentStateChanged += new RoutedEventHandler(SmoothPlayer_CurrentStateChanged);


            // Leaving full screen restores the controls that the idle timer may have hidden.
            Application.Current.Host.Content.FullScreenChanged += new EventHandler(Content_FullScreenChanged);
            // Both idle timers tick once a second and count ticks; their handlers hide the
            // overlays after three.
            mouseMoveTimer.Interval = TimeSpan.FromMilliseconds(1000);
            mouseMoveTimer.Tick += new EventHandler(mouseMoveTimer_Tick);

            thumMouseMoveTimer.Interval = TimeSpan.FromMilliseconds(1000);
            thumMouseMoveTimer.Tick += new EventHandler(thumMouseMoveTimer_Tick);

            flowControl.MouseLeftButtonUp += new MouseButtonEventHandler(flowControl_MouseLeftButtonUp);
            flowControl.LayoutUpdated += new EventHandler(flowControl_LayoutUpdated);
            // Key presses count as activity and bring back the full-screen controls, as mouse
            // movement does.
            this.KeyDown += new KeyEventHandler(Player_KeyDown);


            InitAdManager();

            // The big play button stays hidden until SmoothPlayer_MediaOpened shows it.
            bigPlayButton.Visibility = Visibility.Collapsed;
        }

        void SmoothPlayer_CurrentStateChanged(object sender, RoutedEventArgs e)
        {
            // Only the first switch to Playing per load sends the view log, and only when the info
            // XML supplied a ViewLogUrl.
            if (_isFistPlayAction && SmoothPlayer.CurrentState == SmoothStreamingMediaElementState.Playing)
            {
                _isFistPlayAction = false;
                if (!string.IsNullOrEmpty(VIEWLOG_URI))
                {
                    WebClient wc_log = new WebClient();
                    wc_log.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wc_logDownloadStringCompleted);
                    wc_log.DownloadStringAsync(new Uri(VIEWLOG_URI, UriKind.Relative));
                }
            }
        }

        private void wc_logDownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            if (e.Error == null)
            {
            }
        }

        #endregion

        #region key board
        void Player_KeyDown(object sender, KeyEventArgs e)
        {
            // Reuses the mouse handler, which ignores its arguments, to reset the idle count.
            UserControl_MouseMove(null, null);
        }
        #endregion

        #region Media event
        
        void SmoothPlayer_MediaOpened(object sender, EventArgs e)
        {
            this._isMediaOpen = true;
            // Removing before adding leaves a single Rendering subscription even though
            // MediaOpened fires once per loaded video.
            CompositionTarget.Rendering -= new EventHandler(this.CompositionTarget_Rendering);
            CompositionTarget.Rendering += new EventHandler(this.CompositionTarget_Rendering);

            TimeSpan ts = SmoothPlayer.NaturalDuration.TimeSpan;
            // Total time uses minutes that run past 60, as TimeSpanToString formats them.
            this.totalTimeTextBlock.Text = TimeSpanToString(ts);

            this.bigPlayButton.Visibility = Visibility.Visible;

            if (manifestChanged)
            {
                manifestChanged = false;
            }
            

            // Autostart comes from the StartPlay init parameter, a script call, or a saved resume
            // cookie found by continuePlayCheck.
            if(_isStartPlay)
            {
                BigPlayButton_Click(null,null);
            }
        }

        void SmoothPlayer_MediaEnded(object sender, EventArgs e)
        {
            // Show the toggle as stopped before the post-roll begins.
            this.playPauseButton.IsChecked = false;

            // Detaching the video-area handlers keeps the thumbnail strip from appearing over the
            // end screen; createThumnailList attaches them again on the next load.
            this.gridMovieArea.MouseEnter -= new MouseEventHandler(Grid_MouseEnter);
            this.gridMovieArea.MouseLeave -= new MouseEventHandler(Grid_MouseLeave);
            this.gridMovieArea.MouseMove -= new MouseEventHandler(Grid_MouseMove);

            this.playAd(TypeEnum.PositionType.End);
        }

        void SmoothPlayer_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
        }


        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        #region Player Controller
        private void BigPlayButton_Click(object sender, RoutedEventArgs e)
        {
            // Checks the toggle and routes through PlayPauseButton_Click, so the big button,
            // script calls and autostart share one play path.
            playPauseButton.IsChecked = true;
            PlayPauseButton_Click(sender, e);
        }

        private void PlayPauseButton_Click(object sender, RoutedEventArgs e)
        {
            // While an ad is showing, play presses are refused and the toggle is put back.
            if (_bAdPlaying)
            {
                playPauseButton.IsChecked = false;
                return;
            }
            else if (_currentPositionType == TypeEnum.PositionType.None)
            {
                // 최초 재생하면 재생전 광고부터 플레이한다.
                playPauseButton.IsChecked = false;
                // First press after a load runs the pre-roll ads; playAd calls this method again
                // once they are done.
                playAd(TypeEnum.PositionType.Begin);
                return;
            }
            
            if (playPauseButton.IsChecked == true)
            {
                SmoothPlayer.Play();

                // A pending start position from SetPlayerPosition or the resume cookie is applied
                // once, after Play, and then cleared.
                if (iStartPosition != 0)
                {
                    SmoothPlayer.Position = new TimeSpan(0, 0, iStartPosition);
                    iStartPosition = 0;
                }
                ToolTipService.SetToolTip(playPauseButton, "일시정지");
            }
            else
            {
                SmoothPlayer.Pause();
                ToolTipService.SetToolTip(playPauseButton, "재생");
            }

            // The first real play or pause hides the start overlay and the poster image.
            if (bigPlayButton.Visibility == Visibility.Visible)
            {
                bigPlayButton.Visibility = Visibility.Collapsed;
                thumnail_image.Visibility = Visibility.Collapsed;
            }

            // Any play or pause press also hides the related-video carousel.
            groupFlowControl.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Seek to a position in the current media based off of the slider's values.
        /// </summary>
        private void Seek(double percentComplete)
        {
            // The rendering handler sets duringTickEvent while it moves the slider; seeking at
            // that moment would feed back into the slider.
            if (duringTickEvent) throw new Exception("Can't call Seek() now, you'll get an infinite loop");

            // The slider value is a fraction of the duration; for a 125 s video, 0.5 gives
            // (int)62.5 = 62 s.
            TimeSpan naturalDuration = SmoothPlayer.NaturalDuration.TimeSpan;
            int seconds = (int)(naturalDuration.TotalSeconds * percentComplete);
            SmoothPlayer.Position = new TimeSpan(0, 0, seconds);
        }

        /// <summary>
        /// Used to get the actual Slider of a thumb slider event.
        /// </summary>
        private Slider GetSliderParent(object sender)
        {
            // Walks up the visual tree from the template part that raised the event until it
            // reaches the enclosing Slider.
            FrameworkElement parent = (FrameworkElement)sender;
            do
            {
                parent = (FrameworkElement)VisualTreeHelper.GetParent(parent);
            } while (!(parent is Slider));
            return (Slider)parent;
        }

        private void LeftTrack_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marked handled so the Slider does not process this click further.
            e.Handled = true;
            FrameworkElement leftTrack = (sender as FrameworkElement).FindName("LeftTrack") as FrameworkElement;
            FrameworkElement rightTrack = (sender as FrameworkElement).FindName("RightTrack") as FrameworkElement;
            // Click x divided by the right edge of the right track, both in left-track
            // coordinates, gives the fraction; a click at 150 with the edge at 600 sets 0.25,
            // which on the timeline slider then seeks through TimelineSlider_ValueChanged.
            double xClickPosition = e.GetPosition(leftTrack).X;
            double dblTrackRightEdge = rightTrack.TransformToVisual(leftTrack).Transform(
            new Point(rightTrack.ActualWidth, rightTrack.ActualHeight)).X;
            double xPercentage = xClickPosition / dblTrackRightEdge;
            Slider slider = GetSliderParent(sender);
            slider.Value = xPercentage;
        }

        /// <summary>
        /// Pause the slider while we're dragging on it
        /// </summary>
        private void HorizontalThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            // Only the timeline slider pauses playback during a drag; other sliders sharing the
            // template are ignored.
            if (GetSliderParent(sender) != this.timelineSlider) return;

            // A stopped or closed player is left alone and is not started after the drag.
            bool isStopped = SmoothPlayer.CurrentState == SmoothStreamingMediaElementState.Stopped ||
                              SmoothPlayer.CurrentState == SmoothStreamingMediaElementState.Closed;
            if (isStopped)
            {
                playVideoWhenSliderDragIsOver = false;
            }
            else
            {
                playVideoWhenSliderDragIsOver = true;
                SmoothPlayer.Pause();
            }
        }

        private void HorizontalThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (GetSliderParent(sender) != this.timelineSlider) return;
            // Resume only if DragStarted paused a running video.
            if (playVideoWhenSliderDragIsOver) SmoothPlayer.Play();
        }

        private void TimelineSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Ignore slider moves made by CompositionTarget_Rendering; only user changes seek.
            if (duringTickEvent) return;
            this.Seek(this.timelineSlider.Value);
        }

        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            // Runs every frame once media has opened; the flag wraps the slider update so
            // ValueChanged does not seek back to where the player already is.
            duringTickEvent = true;

            TimeSpan naturalDuration = SmoothPlayer.NaturalDuration.TimeSpan;
            if (naturalDuration.TotalSeconds != 0) // Avoid dividing by zero
            {
                // For example, 30 s into a 120 s video sets the slider to 0.25.
                double newTimelinePosition = SmoothPlayer.Position.TotalSeconds / naturalDuration.TotalSeconds;
                timelineSlider.Value = newTimelinePosition;

                String currentTimeText = TimeSpanToString(SmoothPlayer.Position);
                // The text changes about once a second, so the resume cookie is written at that
                // rate rather than every frame, and only when an mvpKey was passed in.
                if (currentTimeTextBlock.Text != currentTimeText)
                {
                    currentTimeTextBlock.Text = currentTimeText;
                    if (!string.IsNullOrEmpty(_mvpKey))
                    {
                        SetCookie(_mvpKey, ((int)SmoothPlayer.Position.TotalSeconds).ToString());
                    }
                }
            }

            duringTickEvent = false;
        }

        private static String TimeSpanToString(TimeSpan time)
        {
            // Hours fold into minutes, so 1 h 5 min 7 s shows as 65:07.
            return String.Format("{0:00}:{1:00}", (time.Hours * 60) + time.Minutes, time.Seconds);
        }

        private void MuteButton_Click(object sender, RoutedEventArgs e)
        {
            // The tooltip names the action the next click performs.
            bool isMuted = muteButton.IsChecked.Value;
            SmoothPlayer.IsMuted = isMuted;

            if (isMuted == true)
            {
                // Unmute
                ToolTipService.SetToolTip(muteButton, "움소거 해제");
            }
            else
            {
                // Mute
                ToolTipService.SetToolTip(muteButton, "움소거");
            }
        }

        private void FullScreenButton_Click(object sender, RoutedEventArgs e)
        {
            Content c = Application.Current.Host.Content;
            c.IsFullScreen = !c.IsFullScreen;
        }

        private void Content_FullScreenChanged(object sender, EventArgs e)
        {
            if (Application.Current.Host.Content.IsFullScreen)
            {
                // Now in full screen mode
                ToolTipService.SetToolTip(fullScreenButton, "전체화면 해제");
            }
            else
            {
                // Not in full screen mode
                ToolTipService.SetToolTip(fullScreenButton, "전체화면");
                // Outside full screen, the controls are shown again and the idle count stops.
                transportControls.Visibility = Visibility.Visible;
                mouseMoveTimer.Stop();
            }
        }

        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            // Only in full screen, with media playing or paused, does movement show the controls
            // and restart the three-tick countdown.
            if ((SmoothPlayer.CurrentState == SmoothStreamingMediaElementState.Playing
               || SmoothPlayer.CurrentState == SmoothStreamingMediaElementState.Paused) 
               && Application.Current.Host.Content.IsFullScreen)
            {
                transportControls.Visibility = Visibility.Visible;
                iMouseMoveTime = 0;
                mouseMoveTimer.Start();
            }
        }

        void mouseMoveTimer_Tick(object sender, EventArgs e)
        {
            // The counter keeps rising past the threshold; only a mouse or key event resets it.
            iMouseMoveTime++;

            if ((SmoothPlayer.CurrentState == SmoothStreamingMediaElementState.Playing
               || SmoothPlayer.CurrentState == SmoothStreamingMediaElementState.Paused) 
               && Application.Current.Host.Content.IsFullScreen)
            {
                if (iMouseMoveTime >= 3)
                {
                    transportControls.Visibility = Visibility.Collapsed;
                }
            }
        }
        #endregion

        #region Thumnail
        private void pan_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DataContext holds the ThumnailList entry set in createThumnailList.
            StackPanel pan = (StackPanel)sender;
            ThumnailList list = (ThumnailList)pan.DataContext;

            // Seek to the thumbnail's time and start playback if needed; on the first play after a
            // load, this goes through the pre-roll ads first.
            SmoothPlayer.Position = new TimeSpan(0, 0, list.PlaySecond);
            if (SmoothPlayer.CurrentState != SmoothStreamingMediaElementState.Playing)
            {
                playPauseButton.IsChecked = true;
                PlayPauseButton_Click(null, null);
            }
        }

        private void pan_MouseEnter(object sender, MouseEventArgs e)
        {
            StackPanel pan = (StackPanel)sender;
            pan.Background = new SolidColorBrush(Color.FromArgb(255, 66, 108, 128));
        }

        private void pan_MouseLeave(object sender, MouseEventArgs e)
        {
            StackPanel pan = (StackPanel)sender;
            pan.Background = new SolidColorBrush(Colors.Transparent);
        }
        #endregion

        #region Mouse Event
        void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the video area hides the strip at once and stops its idle count.
            Thumbnail_Box.Visibility = Visibility.Collapsed;
            thumMouseMoveTimer.Stop();
        }

        void thumMouseMoveTimer_Tick(object sender, EventArgs e)
        {
            iThumMouseMoveTime++;

            // Three one-second ticks without movement hide the strip.
            if (iThumMouseMoveTime >= 3)
            {
                Thumbnail_Box.Visibility = Visibility.Collapsed;
            }
        }

        void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            // Each move restarts the countdown from zero; during ads the strip stays hidden.
            if (!_bAdPlaying)
            {
                thumMouseMoveTimer.Stop();
                iThumMouseMoveTime = 0;

                Thumbnail_Box.Visibility = Visibility.Visible;
                thumMouseMoveTimer.Start();
            }
        }
        #endregion

        #region URL Event
        /// <summary>
        /// Track whether each fading panel is shown so the buttons can toggle it.
        /// </summary>
        bool bSourcePanelOpened = false;
        bool bHtmlPanelOpened = false;
        private void btnSource_Click(object sender, RoutedEventArgs e)
        {
            // Made visible before fading so the fade-in can be seen; the Completed handler
            // collapses it again once it has faded to 0.
            SourceListPanel.Visibility = Visibility.Visible;
            SourceListPanelView(!bSourcePanelOpened);
        }

        private void btnSourceViewClose_Click(object sender, RoutedEventArgs e)
        {
            SourcePanelView(false);
        }

        private void SourceListPanelView(bool viewed)
        {
            bSourcePanelOpened = viewed;
            // Stop before editing From and To so a fade already under way restarts from the new
            // start value.
            SourceOutPanelOpen.Stop();

            // The storyboard's first child is the opacity animation whose direction is set here.
            DoubleAnimation da = (DoubleAnimation)SourceOutPanelOpen.Children.First();
            if (viewed)
            {
                da.From = 0.0;
                da.To = 1.0;
            }
            else
            {
                da.From = 1.0;
                da.To = 0.0;
            }

            SourceOutPanelOpen.Begin();
        }
        private void SourceOutPanelOpen_Completed(object sender, EventArgs e)
        {
            // Only a fade-out ends at opacity 0; after a fade-in the panel stays visible.
            if (SourceListPanel.Opacity == 0)
            {
                SourceListPanel.Visibility = Visibility.Collapsed;
            }
        }


        private void SourcePanelView(bool viewed)
        {
            bHtmlPanelOpened = viewed;
            // Same fade-and-collapse pattern for the shared HTML/link panel, with
            // SourceOutForHtmlPanelOpen_Completed collapsing it.
            SourceOutForHtmlPanelOpen.Stop();

            DoubleAnimation da = (DoubleAnimation)SourceOutForHtmlPanelOpen.Children.First();
            if (viewed)
            {
                da.From = 0.0;
                da.To = 1.0;
            }
            else
            {
                da.From = 1.0;
                da.To = 0.0;
            }

            SourceOutForHtmlPanelOpen.Begin();
        }

        private void SourceOutForHtmlPanelOpen_Completed(object sender, EventArgs e)
        {
            if (SourcePanel.Opacity == 0)
            {
                SourcePanel.Visibility = Visibility.Collapsed;
            }
        }

        private void btnObjCopy_Click(object sender, RoutedEventArgs e)
        {
            SetClipBoardText(txtObj.Text);
        }
        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            SetClipBoardText(txtCopy.Text);
        }
        public void SetClipBoardText(string text)
        {
            // Reads the page window's clipboardData through the HTML bridge; when the browser does
            // not offer it, the user is told to select the text and copy with Ctrl+C.
            ScriptObject Clipboard = (ScriptObject)HtmlPage.Window.GetProperty("clipboardData");
            if (Clipboard != null)
            {
                // The boolean result of setData picks the success or the failure message.
                bool bIsResult = (bool)Clipboard.Invoke("setData", "text", text);
                if (!bIsResult)
                {
                    MessageChildWindow msg = new MessageChildWindow();
                    msg.Message = "[정보] 복사하지 못하였습니다.";
                    msg.Show();
                }
                else
                {
                    MessageChildWindow msg = new MessageChildWindow();
                    msg.Message = "[정보] 복사 하였습니다.";
                    msg.Show();
                }
            }
            else
            {
                MessageChildWindow msg = new MessageChildWindow();
                msg.Message = "[복사기능에러] 복사하고자 하는 영역에 드래그 하시어 Ctrl+C 키를 이용하여 복사해주세요.";
                msg.Show();
            }
        }
        private void btnSourceHtml_Click(object sender, RoutedEventArgs e)
        {
            // HTML embed view: toggles the shared source panel and closes the share list.
            SourceHtmlPanel.Visibility = Visibility.Visible;
            SourceLinkPanel.Visibility = Visibility.Collapsed;

            SourcePanel.Visibility = Visibility.Visible;
            SourcePanelView(!bHtmlPanelOpened);
            SourceListPanelView(false);
        }

        private void btnSourceLink_Click(object sender, RoutedEventArgs e)
        {
            // The link view always opens the panel rather than toggling it.
            SourceHtmlPanel.Visibility = Visibility.Collapsed;
            SourceLinkPanel.Visibility = Visibility.Visible;

            SourcePanel.Visibility = Visibility.Visible;
            SourcePanelView(true);
            SourceListPanelView(false);
        }

        private void btnSourceTwiter_Click(object sender, RoutedEventArgs e)
        {
            // Opens the share target in a new window when the XML supplied one, and closes the
            // share list either way.
            if (_twiterUrl != null)
            {
                HtmlPage.Window.Navigate(new Uri(_twiterUrl), "_blank");
            }
            SourceListPanelView(false);
        }

        private void btnSourceFaceBook_Click(object sender, RoutedEventArgs e)
        {
            if (_faceBookUrl != null)
            {
                HtmlPage.Window.Navigate(new Uri(_faceBookUrl), "_blank");
            }
            SourceListPanelView(false);
        }

        private void btnSourceQrCode_Click(object sender, RoutedEventArgs e)
        {
            if (_qrCodeImageUrl != null)
            {
                // The QR image path is relative to the application; the panel fades in, and a
                // click on the image fades it out.
                QrCode_Image.Source = new BitmapImage(new Uri(_qrCodeImageUrl, UriKind.Relative));
                QrCodePanel.Visibility = Visibility.Visible;
                QrCodePanelView(true);
            }
            SourceListPanelView(false);
        }

        private void QrCode_Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            QrCodePanelView(false);
        }

        private void QrCodePanelView(bool viewed)
        {
            QrCodePanelOpen.Stop();

            DoubleAnimation da = (DoubleAnimation)QrCodePanelOpen.Children.First();
            if (viewed)
            {
                da.From = 0.0;
                da.To = 1.0;
            }
            else
            {
                da.From = 1.0;
                da.To = 0.0;
            }

            QrCodePanelOpen.Begin();
        }
        private void QrCodePanelOpen_Completed(object sender, EventArgs e)
        {
            if (QrCodePanel.Opacity == 0)
            {
                QrCodePanel.Visibility = Visibility.Collapsed;
            }
        }

        #endregion

        #region Control Bar 4.x Rate
        /// <summary>
        /// False means the next press picks index 4 of SupportedPlaybackRates; true means it goes
        /// back to index 3.
        /// </summary>
        bool isRateAction = false;
        private void btn4x_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Rates are read on each press; any exception, including a list with fewer than
                // five entries, is swallowed and the click does nothing.
                IList<double> rates = SmoothPlayer.SupportedPlaybackRates;

                // Rate changes happen only while playing.
                if (SmoothPlayer.CurrentState == SmoothStreamingMediaElementState.Playing)
                {
                    if (isRateAction)
                    {
                        SmoothPlayer.SetPlaybackRate(rates[3]);
                        isRateAction = false;
                    }
                    else
                    {
                        SmoothPlayer.SetPlaybackRate(rates[4]);
                        isRateAction = true;
                    }
                }
            }
            catch
            { }
        }
        #endregion

        #region InitMovie
        public class Bitrate
        {
            ulong bitrateValue;
            String displayValue;

            public ulong bitrate
            {
                get { return bitrateValue; }
                set { bitrateValue = value; }
            }

            public String display
            {
                get { return displayValue; }
                set { displayValue = value; }
            }
        }

        private void LoadConfiguration(IDictionary<string, string> initParams)
        {
            String scheme = App.Current.Host.Source.Scheme;
            String domain = App.Current.Host.Source.Host;
            int port = App.Current.Host.Source.Port;

            String url = scheme + "://" + domain;
            if (port != 80)
            {
                url += ":" + port;
            }
            DOMAIN = url;

            if (initParams.ContainsKey("InfoXmlPath") && !String.IsNullOrEmpty(initParams["InfoXmlPath"]))
            {
                _InfoXmlPath = initParams["InfoXmlPath"];
            }

            // Boolean.Parse accepts only true or false, in any case; other text throws out of the
            // constructor.
            if (initParams.ContainsKey("StartPlay") && !String.IsNullOrEmpty(initParams["StartPlay"]))
            {
                _isStartPlay = Boolean.Parse(initParams["StartPlay"]);
            }

            if (initParams.ContainsKey("mvpKey") && !String.IsNullOrEmpty(initParams["mvpKey"]))
            {
                _mvpKey = initParams["mvpKey"];
            }

            // Starts the first info XML download.
            initMovieInfo();
        }

        String receiveXml = null;

        private void initMovieInfo()
        {
            // Resets per-video state before each load: share links, article text, thumbnails,
            // group list and ads. The handlers detached here are attached again by setArticleUrl,
            // which keeps repeated loads from stacking them.
            _playMode = TypeEnum.PlayMode.None;
            _twiterUrl = null;
            _faceBookUrl = null;
            _metoDayUrl = null;
            _qrCodeImageUrl = null;

            // Clearing the source and zeroing the volume keep the old video silent until
            // createMovie sets the new source and volume 0.5.
            SmoothPlayer.SmoothStreamingSource = null;
            SmoothPlayer.Volume = 0.0;
            thumnail_image.Visibility = Visibility.Visible;

            // Article initialize
            txtObj.Text = "";
            txtCopy.Text = "";
            btnCopy.IsEnabled = false;

            btnSource.Click -= new RoutedEventHandler(btnSource_Click);
            btnSourceViewClose.Click -= new RoutedEventHandler(btnSourceViewClose_Click);
            SourceOutPanelOpen.Completed -= new EventHandler(SourceOutPanelOpen_Completed);
            SourceOutForHtmlPanelOpen.Completed -= new EventHandler(SourceOutForHtmlPanelOpen_Completed);
            QrCodePanelOpen.Completed -= new EventHandler(QrCodePanelOpen_Completed);

            btnObjCopy.Click -= new RoutedEventHandler(btnObjCopy_Click);
            txtCopy.Text = "";
            btnCopy.IsEnabled = false;
            btnCopy.Click -= new RoutedEventHandler(btnCopy_Click);

            imgWaterMark.Visibility = System.Windows.Visibility.Collapsed;

            // Thumnail initialize
            Thumbnail_Box.Children.Clear();

            // QrCode initialize
            QrCode_Image.Source = null;

            // Group initializse
            _groupPlayList = null;
            // Lets flowControl_LayoutUpdated center the carousel again for the new list.
            groupInit = false;
            groupFlowControl.Visibility = Visibility.Collapsed;

            // AD Url initelize
            _adList = null;
            // Back to None, so the next play press runs the pre-roll again.
            _currentPositionType = TypeEnum.PositionType.None;
            adTimer.Stop();
            AdImage.Visibility = Visibility.Collapsed;
            AdSmoothPlayer.SmoothStreamingSource = null;
            AdSmoothPlayer.Visibility = Visibility.Collapsed;
            _bAdPlaying = false;
            // Allows one view log for the new video.
            _isFistPlayAction = true;

            // _InfoXmlPath may hold a {0} placeholder filled with _currMediaSource, so
            // "info?id={0}" with "42" becomes "info?id=42"; without a placeholder the path is used
            // as is, and without a path nothing loads.
            if (!string.IsNullOrEmpty(_InfoXmlPath))
            {
                WebClient wc = new WebClient();
                wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wc_DownloadStringCompleted);
                wc.DownloadStringAsync(new Uri(string.Format(_InfoXmlPath, _currMediaSource), UriKind.Relative));
            }
        }
        #endregion

        #region flowControl Player
        void flowControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The chosen related video becomes the new info path and is loaded from scratch.
            PlayList selectItem = flowControl.SelectedItem as PlayList;
            _InfoXmlPath = selectItem.InfoXmlPath;

            initMovieInfo();
        }

        bool groupInit = false;
        void flowControl_LayoutUpdated(object sender, EventArgs e)
        {
            // Waits until the carousel has items and is shown, then centers it once; with 5 items
            // the selection goes to index 2.
            if (flowControl.Items.Count > 0 && groupFlowControl.Visibility == System.Windows.Visibility.Visible)
            {
                // 최초 한번만 애니매이션 효과..
                if (!groupInit)
                {
                    groupInit = true;
                    flowControl.SelectedIndex = flowControl.Items.Count / 2;
                }
            }
        }
        #endregion

        #region Parsing
        /// <summary>
        /// 공통 XML 정보 읽어 드림
        /// </summary>
        void wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // Download errors are ignored, leaving the reset state in place.
            if (e.Error == null)
            {
                receiveXml = e.Result;
                // A response containing document.cookie past its first character is treated as a
                // cookie page, not XML. The text between its first and last single quotes is
                // appended to the path and the load is retried, so ...='k=v'... adds "&k=v".
                if (receiveXml.IndexOf("document.cookie") > 0)
                {
                    if (!retry)
                    {
                        int idx = receiveXml.IndexOf("'");
                        int lastIdx = receiveXml.LastIndexOf("'");

                        // Length lastIdx - 1 - idx takes only the characters strictly between the
                        // two quotes.
                        string addCookie = receiveXml.Substring(idx + 1, lastIdx - 1 - idx);
                        _InfoXmlPath = _InfoXmlPath + "&" + addCookie;
                        // retry stays set, so a later cookie page is not retried.
                        retry = true;
                        initMovieInfo();
                    }
                }
                else
                {
                    try
                    {
                        // 진행률체크 경로 자동인식
                        setContentUrl(receiveXml);

                        // 상태체크
                        bool bStatus = stautsCheck(receiveXml);
                        // Binding runs only when conversion is complete; otherwise the progress
                        // window is open and reloads when it closes.
                        if (bStatus)
                        {
                            ContentBinding();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Parse or binding errors from any step are shown with this prefix.
                        MessageBox.Show("createMovie : " + ex.Message);
                    }
                }
            }
        }
        bool retry = false;

        private void setContentUrl(string xmlContent)
        {
            if (xmlContent != null && xmlContent != String.Empty)
            {
                XDocument xeRoot = XDocument.Parse(xmlContent);
                // When several ContentUrlInfo elements exist, later ones overwrite earlier values.
                foreach (XElement xeContentUrlInfo in xeRoot.Descendants("ContentUrlInfo"))
                {
                    if (xeContentUrlInfo.Element("ProgressUrl") != null)
                        PROGRESS_URI = xeContentUrlInfo.Element("ProgressUrl").Value;

                    if (xeContentUrlInfo.Element("ViewLogUrl") != null)
                        VIEWLOG_URI = xeContentUrlInfo.Element("ViewLogUrl").Value;

                    if (xeContentUrlInfo.Element("DownLogUrl") != null)
                        DOWNLOG_URI = xeContentUrlInfo.Element("DownLogUrl").Value;
                }
            }
        }

        private bool stautsCheck(string xmlContent)
        {
            bool bRet = true;
            // ProgressInfoXml reads the conversion status from the same XML.
            var pInfoXml = new ProgressInfoXml();
            var pInfo = pInfoXml.ParseInfo(xmlContent);
            if (pInfo.Status != TypeEnum.CONVERT_STATE.COMPLETE)
            {
                // 상태 체크후 파일 변환 중이면.
                // URI 에서 실제 정보를 주지 못할시 Default 에러 정보 보여줌
                _progresser = new Progresser(pInfo, PROGRESS_URI);
                _progresser.Width = this.ActualWidth;

                _progresser.Closed += new EventHandler(progresser_Closed);
                _progresser.Show();
                bRet = false;
            }
            return bRet;
        }

        void progresser_Closed(object sender, EventArgs e)
        {
            // Closing the progress window reloads the same info path and checks the status again.
            initMovieInfo();
        }

        /// <summary>
        /// Fills the player from receiveXml in order: share and embed links, main video, watermark,
        /// thumbnails, related videos, ads, then the resume check. An exception escaping any step,
        /// such as createMovie rethrowing, skips the steps after it.
        /// </summary>
        private void ContentBinding()
        {
            // 사파리 화면 숨김
            setArticleUrl(receiveXml);

            // 무비 세팅
            createMovie(receiveXml);

            // WaterMart
            createWaterMark(receiveXml);

            // 썸네일 데이터 파싱
            createThumnailList(parseThumnailData(receiveXml));

            // 그룹리스트 파싱
            createGroupPlayList(receiveXml);

            // 광고 표출
            createAdList(receiveXml);

            // 연속재생체크
            continuePlayCheck();
        }

        private void createMovie(string xmlContent)
        {
            try
            {
                // 공통적으로 사용하는 미디어 정보
                string strPlayMode = null;
                string strMainMovieUri = null;
                string strThumbMovieUri = null;

                if (xmlContent != null && xmlContent != String.Empty)
                {
                    XDocument xeRoot = XDocument.Parse(xmlContent);
                    // Each PlayInfo needs PlayMode, PlaySource and ThumNailSource; a missing
                    // element or an unknown mode name throws, and the last PlayInfo wins.
                    foreach (XElement xePlayInfo in xeRoot.Descendants("PlayInfo"))
                    {
                        strPlayMode = xePlayInfo.Element("PlayMode").Value;
                        strMainMovieUri = xePlayInfo.Element("PlaySource").Value;
                        strThumbMovieUri = xePlayInfo.Element("ThumNailSource").Value;

                        var result = Enum.Parse(typeof(TypeEnum.PlayMode), strPlayMode, false);
                        if (result != null)
                        {
                            _playMode = (TypeEnum.PlayMode)result;
                        }
                    }
                }

                // UI 초기화
                timelineSlider.Visibility = Visibility.Visible;
                currentTimeTextBlock.Visibility = Visibility.Visible;
                timeSpliter.Visibility = Visibility.Visible;
                totalTimeTextBlock.Visibility = Visibility.Visible;
                imgLive.Visibility = Visibility.Collapsed;

                // Live hides the timeline and clock and shows the live badge; Vod and None keep
                // the defaults set just above.
                switch (_playMode)
                {
                    case TypeEnum.PlayMode.Live:
                        timelineSlider.Visibility = Visibility.Collapsed;
                        currentTimeTextBlock.Visibility = Visibility.Collapsed;
                        timeSpliter.Visibility = Visibility.Collapsed;
                        totalTimeTextBlock.Visibility = Visibility.Collapsed;
                        imgLive.Visibility = Visibility.Visible;
                        break;
                    case TypeEnum.PlayMode.Vod:
                        // default
                        break;
                    case TypeEnum.PlayMode.None:
                        // default
                        break;
                }

                if (strMainMovieUri != null)
                {
                    // Setting the source starts opening the stream; SmoothPlayer_MediaOpened
                    // follows once it is ready.
                    SmoothPlayer.SmoothStreamingSource = new Uri(strMainMovieUri, UriKind.Relative);
                    SmoothPlayer.Volume = 0.5;
                }


                if (strThumbMovieUri != null)
                {
                    thumnail_image.Source = new BitmapImage(new Uri(strThumbMovieUri, UriKind.Relative));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void setArticleUrl(string xmlContent)
        {
            // Re-attaches the handlers that initMovieInfo removed, so each load has one of each.
            SourcePanel.Opacity = 0.0;
            SourcePanel.Visibility = Visibility.Collapsed;
            btnSource.Click += new RoutedEventHandler(btnSource_Click);
            btnSourceViewClose.Click += new RoutedEventHandler(btnSourceViewClose_Click);
            SourceOutPanelOpen.Completed += new EventHandler(SourceOutPanelOpen_Completed);
            SourceOutForHtmlPanelOpen.Completed += new EventHandler(SourceOutForHtmlPanelOpen_Completed);
            QrCodePanelOpen.Completed += new EventHandler(QrCodePanelOpen_Completed);

            // Article
            string _html = null;
            // These locals shadow the fields of the same names and are copied to them at the end.
            string _linkUrl = null;
            string _twiterUrl = null;
            string _faceBookUrl = null;
            string _metoDayUrl = null;
            string _qrCodeImageUrl = null;

            if (xmlContent != null && xmlContent != String.Empty)
            {
                XDocument xeRoot = XDocument.Parse(xmlContent);
                // Missing elements leave a value null; later ArticleUrlInfo elements overwrite
                // earlier ones.
                foreach (XElement xeArticleUrlInfo in xeRoot.Descendants("ArticleUrlInfo"))
                {
                    if (xeArticleUrlInfo.Element("Html") != null) _html = xeArticleUrlInfo.Element("Html").Value;
                    if (xeArticleUrlInfo.Element("LinkUrl") != null) _linkUrl = xeArticleUrlInfo.Element("LinkUrl").Value;
                    if (xeArticleUrlInfo.Element("TwiterUrl") != null) _twiterUrl = xeArticleUrlInfo.Element("TwiterUrl").Value;
                    if (xeArticleUrlInfo.Element("FaceBookUrl") != null) _faceBookUrl = xeArticleUrlInfo.Element("FaceBookUrl").Value;
                    if (xeArticleUrlInfo.Element("MetoDayUrl") != null) _metoDayUrl = xeArticleUrlInfo.Element("MetoDayUrl").Value;
                    if (xeArticleUrlInfo.Element("QrCodeImageUrl") != null) _qrCodeImageUrl = xeArticleUrlInfo.Element("QrCodeImageUrl").Value;
                }
            }

            // Copy buttons are enabled and wired only when there is text to copy; initMovieInfo
            // detaches their handlers before the next load.
            if (!string.IsNullOrEmpty(_html))
            {
                txtObj.Text = _html;
                btnObjCopy.IsEnabled = true;
                btnObjCopy.Click += new RoutedEventHandler(btnObjCopy_Click);
            }
            else
            {
                txtObj.Text = "";
                btnObjCopy.IsEnabled = false;
            }

            if (!string.IsNullOrEmpty(_linkUrl))
            {
                if (_linkUrl.Contains("http://") || _linkUrl.Contains("https://"))
                {
                    txtCopy.Text = _linkUrl;
                }
                else
                {
                    txtCopy.Text = DOMAIN + _linkUrl;
                }
                btnCopy.IsEnabled = true;
                btnCopy.Click += new RoutedEventHandler(btnCopy_Click);
            }
            else
            {
                txtCopy.Text = "";
                btnCopy.IsEnabled = false;
            }

            this._twiterUrl = _twiterUrl;
            this._faceBookUrl = _faceBookUrl;
            this._metoDayUrl = _metoDayUrl;
            this._qrCodeImageUrl = _qrCodeImageUrl;  
        }

        private void createWaterMark(string xmlContent)
        {
            try
            {
                if (xmlContent != null && xmlContent != String.Empty)
                {
                    // WaterMark
                    Uri _ImagePath = null;
                    TypeEnum.WaterMarkType _Type = TypeEnum.WaterMarkType.None;
                    bool _IsBold = false;
                    bool _isItalic = false;
                    // Defaults that stay in place when an attribute fails to parse: 5% opacity,
                    // top right.
                    double _opacity = 0.05;
                    HorizontalAlignment _halign = HorizontalAlignment.Right;
                    VerticalAlignment _valign = VerticalAlignment.Top;
                    XDocument xeRoot = XDocument.Parse(xmlContent);
                    foreach (XElement xeWaterMarkConfig in xeRoot.Descendants("WaterMarkConfig"))
                    {
                        // All eight attributes must exist; a missing one throws to the outer
                        // catch, and no watermark is shown.
                        string typeValue = xeWaterMarkConfig.Attribute("typevalue").Value;
                        string text = xeWaterMarkConfig.Attribute("text").Value;
                        string bold = xeWaterMarkConfig.Attribute("bold").Value;
                        string itelic = xeWaterMarkConfig.Attribute("itelic").Value;
                        string imagename = xeWaterMarkConfig.Attribute("imagename").Value;
                        string halign = xeWaterMarkConfig.Attribute("halign").Value;
                        string valign = xeWaterMarkConfig.Attribute("valign").Value;
                        string opacity = xeWaterMarkConfig.Attribute("opacity").Value;

                        if (!string.IsNullOrEmpty(imagename))
                        {
                            _ImagePath = new Uri(imagename, UriKind.Absolute);
                        }
                        // Each value is parsed in its own try, so one bad value keeps its default
                        // without losing the others.
                        try
                        {
                            var result = Enum.Parse(typeof(TypeEnum.WaterMarkType), typeValue, false);
                            if (result != null)
                            {
                                _Type = (TypeEnum.WaterMarkType)result;
                            }
                        }
                        catch
                        {

                        }

                        try
                        {
                            _IsBold = bool.Parse(bold);
                        }
                        catch
                        {

                        }

                        try
                        {
                            _isItalic = bool.Parse(itelic);
                        }
                        catch
                        {

                        }

                        try
                        {
                            var aHAlign = Enum.Parse(typeof(HorizontalAlignment), halign, false);
                            if (aHAlign != null)
                            {
                                _halign = (HorizontalAlignment)aHAlign;
                            }
                        }
                        catch
                        {

                        }

                        try
                        {
                            var aVAlign = Enum.Parse(typeof(VerticalAlignment), valign, false);
                            if (aVAlign != null)
                            {
                                _valign = (VerticalAlignment)aVAlign;
                            }
                        }
                        catch
                        {

                        }

                        try
                        {
                            // Invariant culture keeps "0.3" readable whatever the browser locale.
                            _opacity = Double.Parse(opacity, System.Globalization.CultureInfo.InvariantCulture);
                        }
                        catch
                        {

                        }
                    }
                    // Only the Image type with a non-empty imagename is shown; the absolute URI
                    // comes from imagename.
                    if (_ImagePath != null && _Type == TypeEnum.WaterMarkType.Image)
                    {
                        imgWaterMark.Source = new BitmapImage(_ImagePath);
                        imgWaterMark.HorizontalAlignment = _halign;
                        imgWaterMark.VerticalAlignment = _valign;
                        imgWaterMark.Opacity = _opacity;
                        imgWaterMark.Visibility = System.Windows.Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("setArticleUrl : " + ex.Message);
            }
        }
        private void imgWaterMark_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            // A watermark image that fails to load is hidden.
            imgWaterMark.Visibility = System.Windows.Visibility.Collapsed;
        }

        public List<ThumnailList> parseThumnailData(string xmlContent)
        {
            // Returns the entries read before any failure; a missing Path or Time, or a
            // non-numeric Time, stops parsing and shows a message.
            List<ThumnailList> list = new List<ThumnailList>();
            try
            {
                if (xmlContent != null && xmlContent != String.Empty)
                {
                    XDocument xeRoot = XDocument.Parse(xmlContent);
                    foreach (XElement xeThumnail in xeRoot.Descendants("Thumnail"))
                    {
                        string path = xeThumnail.Element("Path").Value;
                        string time = xeThumnail.Element("Time").Value;

                        ThumnailList info = new ThumnailList();
                        info.ThumbnailPath = path;
                        info.PlaySecond = int.Parse(time);
                        list.Add(info);
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("parseThumnailData" + e.Message);
            }
            return list;
        }

        private void createThumnailList(List<ThumnailList> thums)
        {
            // Each entry becomes a clickable panel with a 55-wide image over its time label; for
            // example, 125 s shows as 02:05.
            for (int i = 0; i < thums.Count; i++)
            {
                ThumnailList tmp = thums[i];

                StackPanel pan = new StackPanel();
                Image img = new Image();
                TextBlock tb = new TextBlock();

                pan.Margin = new Thickness(5);
                pan.Cursor = Cursors.Hand;
                pan.MouseLeftButtonDown += new MouseButtonEventHandler(pan_MouseLeftButtonDown);
                pan.MouseEnter += new MouseEventHandler(pan_MouseEnter);
                pan.MouseLeave += new MouseEventHandler(pan_MouseLeave);


                img.Source = new BitmapImage(new Uri(tmp.ThumbnailPath, UriKind.Relative));
                img.HorizontalAlignment = HorizontalAlignment.Center;
                img.Width = 55;
                img.Margin = new Thickness(5, 5, 5, 0);
                img.ImageFailed += new EventHandler<ExceptionRoutedEventArgs>(img_ImageFailed);

                tb.Text = TimeSpanToString(new TimeSpan(0, 0, tmp.PlaySecond));
                tb.Foreground = new SolidColorBrush(Colors.White);
                tb.HorizontalAlignment = HorizontalAlignment.Center;
                tb.VerticalAlignment = VerticalAlignment.Center;
                tb.FontFamily = new FontFamily("Verdana");
                tb.FontSize = 10;

                pan.Children.Add(img);
                pan.Children.Add(tb);
                // DataContext carries the entry back to pan_MouseLeftButtonDown.
                pan.DataContext = tmp;
                Thumbnail_Box.Children.Add(pan);
            }
            // Removing and then adding keeps one subscription per handler across reloads and after
            // SmoothPlayer_MediaEnded removed them.
            gridMovieArea.MouseEnter -= new MouseEventHandler(Grid_MouseEnter);
            gridMovieArea.MouseLeave -= new MouseEventHandler(Grid_MouseLeave);
            gridMovieArea.MouseMove -= new MouseEventHandler(Grid_MouseMove);
            gridMovieArea.MouseEnter += new MouseEventHandler(Grid_MouseEnter);
            gridMovieArea.MouseLeave += new MouseEventHandler(Grid_MouseLeave);
            gridMovieArea.MouseMove += new MouseEventHandler(Grid_MouseMove);
        }

        void img_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            Image img = (Image)sender;
            // Broken thumbnails fall back to the bundled placeholder image.
            img.Source = new BitmapImage(new Uri("Images/noimg.png", UriKind.Relative));
        }

        // 연속재생기능
        /// <summary>
        /// 연속재생용 CLASS 그룹 초기화
        /// </summary>
        public void createGroupPlayList(string xmlContent)
        {
            // A fresh collection for each load; it is bound to the carousel only when non-empty,
            // otherwise the carousel's ItemsSource is left as it was.
            _groupPlayList = new ObservableCollection<PlayList>();
            try
            {
                if (xmlContent != null && xmlContent != String.Empty)
                {
                    string _ThumNailSource = "";
                    string _InfoXmlPath = "";
                    string _Title = "";
                    XDocument xeRoot = XDocument.Parse(xmlContent);
                    // Each GroupMovie needs ThumNailSource, InfoXmlPath and Title; a missing one
                    // stops the loop, and the entries read so far are kept.
                    foreach (XElement xeGroup in xeRoot.Descendants("GroupMovie"))
                    {
                        _ThumNailSource = xeGroup.Element("ThumNailSource").Value;
                        _InfoXmlPath = xeGroup.Element("InfoXmlPath").Value;
                        _Title = xeGroup.Element("Title").Value;

                        var pinfo = new PlayList();
                        pinfo.ThumNailSource = _ThumNailSource;
                        pinfo.InfoXmlPath = _InfoXmlPath;
                        pinfo.Title = _Title;
                        _groupPlayList.Add(pinfo);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("createGroupPlayList:" + ex.Message);
            }
            if (_groupPlayList.Count > 0)
            {
                flowControl.ItemsSource = _groupPlayList;
            }
        }

        /// <summary>
        /// 광고기능 처리
        /// </summary>
        public void createAdList(string xmlContent)
        {
            // Builds the ad queue that playAd consumes, in document order.
            _adList = new List<AdList>();
            try
            {
                if (xmlContent != null && xmlContent != String.Empty)
                {
                    string _position = "";
                    string _typevalue = "";
                    string _timevalue = "";

                    int _iTimevalue;
                    TypeEnum.PositionType _PositionType = TypeEnum.PositionType.None;
                    TypeEnum.AdType _AdType = TypeEnum.AdType.None;

                    XDocument xeRoot = XDocument.Parse(xmlContent);
                    foreach (XElement xeAd in xeRoot.Descendants("Ad"))
                    {
                        _position = xeAd.Attribute("position").Value;
                        _typevalue = xeAd.Attribute("typevalue").Value;
                        _timevalue = xeAd.Attribute("timevalue").Value;

                        // Enum names must match case exactly; an unknown name or a non-numeric
                        // timevalue stops parsing, and the ads read so far are kept.
                        var aPositionResult = Enum.Parse(typeof(TypeEnum.PositionType), _position, false);
                        if (aPositionResult != null)
                        {
                            _PositionType = (TypeEnum.PositionType)aPositionResult;
                        }

                        var aAdTypeResult = Enum.Parse(typeof(TypeEnum.AdType), _typevalue, false);
                        if (aAdTypeResult != null)
                        {
                            _AdType = (TypeEnum.AdType)aAdTypeResult;
                        }
                        _iTimevalue = int.Parse(_timevalue);


                        // 광고 URI 및 재생시간 이미지인 경우 재생시간은 필요합니다.
                        // 동영상인경우 재생시간은 상관없음.

                        foreach (XElement xePath in xeAd.Descendants("Path"))
                        {
                            // Every Path child becomes its own entry sharing the Ad's position,
                            // type and time, so one Ad element can queue several ads.
                            var aList = new AdList();
                            aList.AdType = _AdType;
                            aList.Position = _PositionType;
                            aList.Interval = _iTimevalue;
                            aList.Path = xePath.Value;

                            _adList.Add(aList);
                        }
                        
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("createAdList:" + ex.Message);
            }
        }

        void continuePlayCheck()
        {
            try
            {
                // 연속재생체크
                if (!string.IsNullOrEmpty(_mvpKey))
                {
                    // A saved position for this mvpKey, written by CompositionTarget_Rendering,
                    // makes the video resume there and start as soon as it opens; a non-numeric
                    // value is ignored.
                    string _ContinueSecond = GetCookie(_mvpKey);
                    if (_ContinueSecond != null)
                    {
                        iStartPosition = int.Parse(_ContinueSecond);
                        _isStartPlay = true;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        #region Cookie

        void SetCookie(string key, string value)
        {
            
            // The cookie lasts 365 days, with the expiry written in the "R" (GMT) date format.
            DateTime expires = DateTime.Now + TimeSpan.FromDays(365);

            string cookie = key + "=" + value + ";" + "expires=" + expires.ToString("R");

            // Assigning document.cookie adds or replaces this one cookie rather than the whole
            // set.
            HtmlPage.Document.SetProperty("cookie", cookie);
        }

        string GetCookie(string key)
        {
            // Splits "a=1; b=2" into trimmed pairs; a pair whose value contains '=' has more than
            // two parts and is skipped. Returns null when the key is absent.
            string[] parts = HtmlPage.Document.Cookies.Split(';');
            foreach (string c in parts)
            {
                string[] kvp = c.Split('=');
                if (kvp.Length == 2)
                {
                    if (kvp[0].Trim() == key.Trim())
                        return kvp[1].Trim();
                }
            }
            return null;
        }
        #endregion
        #endregion
    }
}
