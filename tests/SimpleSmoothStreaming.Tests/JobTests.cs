/*
 * Drives the player end to end through the Site harness, one user-visible job per test. Each test
 * builds an info document from Site.Info, usually Site.Play plus extra XML parts. It can add
 * served files with Write or ad manifests with Manifest, and starts the site inside a using block.
 * It then acts through Do steps and page-script calls with Js, and reads the result through Text,
 * Source, Visible, ToolTip, Get and site.Media. Requests counts how often a path was asked for,
 * which is how reloads and one-shot requests are checked. Later effects are awaited with Until or
 * "wait" steps, and Plugin's static Errors, Windows, Cookies and Clipboard record what the player
 * reported.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.Media.SmoothStreaming;
using Silverlight;
using Xunit;

namespace SimpleSmoothStreaming.Tests
{
    /// <summary>One test for each thing the control does, through App on the stand-in, as a user or the page would.</summary>
    public class JobTests
    {
        /// <summary>
        /// Shorthand for the state that most assertions compare site.Media.CurrentState against.
        /// </summary>
        const SmoothStreamingMediaElementState Playing = SmoothStreamingMediaElementState.Playing;

        [Fact]
        public void LoadBindsPosterManifestAndBigPlayButton()
        {
            // The 75 given to Site shows as a total time of 01:15, that is 75 s split into 1
            // minute and 15 seconds.
            using (Site site = new Site(Site.Info(Site.Play), 75).Start())
            {
                // Loading asks for the info document exactly once, with a src query added to the
                // path.
                Assert.Equal(1, site.Requests("/info.xml?src="));
                Assert.Equal("poster.png", site.Source("thumnail_image"));
                Assert.Equal("01:15", site.Text("totalTimeTextBlock"));
                // Before any play the big play button and the timeline are shown and the live
                // badge is not, because the default info is not the Live variant used in
                // RuleTests.
                Assert.True(site.Visible("bigPlayButton"));
                Assert.True(site.Visible("timelineSlider"));
                Assert.False(site.Visible("imgLive"));
                Assert.Empty(Plugin.Errors);
            }
        }

        [Fact]
        public void ProgressWindowPollsUntilCompleteThenReloads()
        {
            // A ProgressUrl inside ContentUrlInfo puts the player into polling mode; the info
            // itself reports RUNNING at 30.
            string info = "<ContentUrlInfo><ProgressUrl>URL/progress.xml</ProgressUrl></ContentUrlInfo>" + Site.Play;
            // The site is not started yet, so progress.xml can be written before the first poll.
            using (Site site = new Site(Site.Info(info, "RUNNING", "30")))
            {
                site.Write("progress.xml", Site.Info("", "READY", "10")).Start();
                // The window already shows the polled READY at 10, not the 30 from the info
                // document, so the first poll's answer replaces the initial values.
                Assert.Equal("준비중", site.Text("InfoText"));
                Assert.Equal("10%", site.Text("pecentText"));
                Assert.Equal(10, site.Get<ProgressBar>("Progress").Value);
                ChildWindow window = Plugin.Windows.Single();
                // Closing the window by hand has no effect while polling goes on: it is still
                // listed in Plugin.Windows.
                window.Close();
                Assert.Contains(window, Plugin.Windows);

                // A COMPLETE answer plus a fresh info document set up the reload that ends the
                // progress phase.
                site.Write("progress.xml", Site.Info("", "COMPLETE")).Write("info.xml", Site.Info(info));
                // An empty Plugin.Windows means the progress window closed itself once COMPLETE
                // came back.
                Assert.True(site.Until(() => !Plugin.Windows.GetEnumerator().MoveNext(), 7));
                Plugin.Settle(5);
                // A second info request shows the player reloaded, and the total time is now the
                // 00:10 a Site without a length gives.
                Assert.Equal(2, site.Requests("/info.xml?src="));
                Assert.Equal("00:10", site.Text("totalTimeTextBlock"));
            }
        }

        [Fact]
        public void CookieGateAppendsTheCookieAndAsksAgain()
        {
            using (Site site = new Site(Site.Info(Site.Play)))
            {
                // The handler answers the first info request with a page that only sets a cookie
                // in script. Requests already carrying k=v, and paths outside /info, get null, and
                // the 00:10 asserted below shows the regular info then came through.
                site.Start("InfoXmlPath=info.xml?id=1", q => q.Contains("k=v") || !q.StartsWith("/info") ? null : "<html><script>document.cookie='k=v';</script></html>");
                // The cookie pair from the script is appended with & to the existing query and the
                // document is fetched again, and each of the two URLs is asked for exactly once.
                Assert.Equal(1, site.Requests("/info.xml?id=1"));
                Assert.Equal(1, site.Requests("/info.xml?id=1&k=v"));
                Assert.Equal("00:10", site.Text("totalTimeTextBlock"));
            }
        }

        [Fact]
        public void PreRollAdsPlayInOrderThenTheMainVideoAndTheTogglePauses()
        {
            // Three ads: a Begin image ad with time 1, an End image ad, and a Movie ad at position
            // 0 whose manifest is registered with Manifest below.
            string ads = "<Ad position=\"Begin\" typevalue=\"Image\" timevalue=\"1\"><Path>ad.png</Path></Ad>"
                + "<Ad position=\"End\" typevalue=\"Image\" timevalue=\"1\"><Path>end.png</Path></Ad>"
                + "<Ad position=\"0\" typevalue=\"Movie\" timevalue=\"0\"><Path>URL/ad.ism/Manifest</Path></Ad>";
            using (Site site = new Site(Site.Info(Site.Play + ads)).Manifest("ad.ism/Manifest", 1).Start())
            {
                // The click starts the Begin image ad first, and the main media must not be
                // playing while it shows.
                site.Do("click bigPlayButton");
                Assert.Equal("ad.png", site.Source("AdImage"));
                Assert.True(site.Visible("AdImage"));
                Assert.NotEqual(Playing, site.Media.CurrentState);

                // After the image ad the movie ad player takes over. Then the main video plays,
                // and the ad player, big play button and poster are all hidden.
                Assert.True(site.Until(() => site.Visible("AdSmoothPlayer")));
                Assert.False(site.Visible("AdImage"));
                Assert.True(site.Until(() => site.Media.CurrentState == Playing));
                Assert.False(site.Visible("AdSmoothPlayer"));
                Assert.False(site.Visible("bigPlayButton"));
                Assert.False(site.Visible("thumnail_image"));
                // While playing, the play/pause tooltip shows its pause text; after a pause it
                // shows its play text.
                Assert.Equal("일시정지", site.ToolTip("playPauseButton"));

                // Each click on the toggle flips between Paused and Playing.
                site.Do("click playPauseButton");
                Assert.Equal(SmoothStreamingMediaElementState.Paused, site.Media.CurrentState);
                Assert.Equal("재생", site.ToolTip("playPauseButton"));
                site.Do("click playPauseButton");
                Assert.Equal(Playing, site.Media.CurrentState);
            }
        }

        [Fact]
        public void EndPlaysPostRollThenRelatedVideosAndAClickLoadsOne()
        {
            // One End image ad and three related-video entries, each with thumbnail, info path and
            // title.
            string parts = Site.Play + "<Ad position=\"End\" typevalue=\"Image\" timevalue=\"1\"><Path>end.png</Path></Ad>"
                + "<GroupMovie><ThumNailSource>a.png</ThumNailSource><InfoXmlPath>a.xml</InfoXmlPath><Title>A</Title></GroupMovie>"
                + "<GroupMovie><ThumNailSource>b.png</ThumNailSource><InfoXmlPath>b.xml</InfoXmlPath><Title>B</Title></GroupMovie>"
                + "<GroupMovie><ThumNailSource>c.png</ThumNailSource><InfoXmlPath>c.xml</InfoXmlPath><Title>C</Title></GroupMovie>";
            // The length of 1 lets the main video end soon after play, so the post-roll path is
            // reached within the test.
            using (Site site = new Site(Site.Info(parts), 1).Start())
            {
                site.Do("click bigPlayButton");
                // The End ad shows end.png, and the related-video panel stays hidden while the ad
                // is up.
                Assert.True(site.Until(() => site.Visible("AdImage")));
                Assert.Equal("end.png", site.Source("AdImage"));
                Assert.False(site.Visible("groupFlowControl"));

                // After the ad the cover flow appears and settles on index 1, the middle of the
                // three entries, and the shown title is that entry's B.
                Assert.True(site.Until(() => site.Visible("groupFlowControl")));
                Assert.True(site.Until(() => site.Get<ControlLibrary.CoverFlowControl>("flowControl").SelectedIndex == 1));
                Assert.Equal("B", site.Text("TitlePanel/0"));
                Assert.Equal("c.png", site.Source("flowControl/2"));

                // Clicking the third cover loads that entry by requesting its InfoXmlPath, c.xml.
                site.Do("click flowControl/2");
                Assert.Equal(1, site.Requests("/c.xml"));
            }
        }

        [Fact]
        public void TimelineShowsTimeAndSeeksByClickAndDrag()
        {
            // 3700 s shows as 61:40, so minutes are not folded into hours.
            using (Site site = new Site(Site.Info(Site.Play), 3700).Start())
            {
                Assert.Equal("61:40", site.Text("totalTimeTextBlock"));
                // A click at 320 on the left track is expected to seek to half of 3700 s, which is
                // 1850 s. The current-time text then shows this as 30:50.
                site.Do("click bigPlayButton", "click LeftTrack 320");
                Assert.Equal(1850, (int)site.Media.Position.TotalSeconds);
                Assert.True(site.Until(() => site.Text("currentTimeTextBlock") == "30:50"));

                // Sliding to 0.25 seeks to 3700 × 0.25 = 925 s without stopping play, and the
                // slider settles back near 0.25 as position updates arrive.
                site.Do("slide timelineSlider 0.25");
                Assert.Equal(925, (int)site.Media.Position.TotalSeconds);
                Assert.Equal(Playing, site.Media.CurrentState);
                Assert.True(site.Until(() => Math.Abs(site.Get<Slider>("timelineSlider").Value - 0.25) < 0.01));
            }
        }

        [Fact]
        public void VolumeMuteAndFourTimes()
        {
            using (Site site = new Site(Site.Info(Site.Play)).Start())
            {
                // The volume slider starts at 0.5.
                Assert.Equal(0.5, site.Get<Slider>("volumeSlider").Value);
                // Muting keeps the slider's 0.2 as the media volume instead of zeroing it.
                site.Do("slide volumeSlider 0.2", "click muteButton");
                Assert.Equal(0.2, site.Media.Volume);
                Assert.True(site.Media.IsMuted);
                Assert.Equal("움소거 해제", site.ToolTip("muteButton"));

                // The 4x button only sets rate 4 once play has started; a second click returns to
                // 1, and a second mute click unmutes and restores the mute tooltip.
                site.Do("click bigPlayButton", "click btn4x");
                Assert.Equal(4.0, site.Media.PlaybackRate);
                site.Do("click btn4x", "click muteButton");
                Assert.Equal(1.0, site.Media.PlaybackRate);
                Assert.False(site.Media.IsMuted);
                Assert.Equal("움소거", site.ToolTip("muteButton"));
            }
        }

        [Fact]
        public void FullScreenHidesTheIdleBarAndInputBringsItBack()
        {
            using (Site site = new Site(Site.Info(Site.Play)).Start())
            {
                // Full screen is entered before play, and the mouse move on LayoutRoot then lets
                // the idle timeout hide the transport bar.
                site.Do("click fullScreenButton", "click bigPlayButton", "move LayoutRoot");
                Assert.True(site.Host.App.Host.Content.IsFullScreen);
                Assert.Equal("전체화면 해제", site.ToolTip("fullScreenButton"));
                Assert.True(site.Until(() => !site.Visible("transportControls")));

                // Any key shows the bar at once, and the idle timeout hides it again later.
                site.Do("key");
                Assert.True(site.Visible("transportControls"));
                Assert.True(site.Until(() => !site.Visible("transportControls")));
                // Leaving full screen brings the bar back and restores the enter-full-screen
                // tooltip.
                site.Do("click fullScreenButton");
                Assert.True(site.Visible("transportControls"));
                Assert.Equal("전체화면", site.ToolTip("fullScreenButton"));
            }
        }

        [Fact]
        public void ThumbnailsShowOnMoveSeekOnClickAndHideWhenIdle()
        {
            // Two thumbnails at 3 and 7 seconds; only t1.png is written, so the second image
            // cannot load.
            string thumbs = "<Thumnail><Path>t1.png</Path><Time>3</Time></Thumnail><Thumnail><Path>missing.png</Path><Time>7</Time></Thumnail>";
            using (Site site = new Site(Site.Info(Site.Play + thumbs)).Write("t1.png", "png").Start())
            {
                // Moving over the movie area opens the strip. An item whose image fails falls back
                // to Images/noimg.png, and its time of 7 shows as 00:07.
                site.Do("move gridMovieArea");
                Assert.True(site.Visible("Thumbnail_Box"));
                Assert.Equal("t1.png", site.Source("Thumbnail_Box/0/0"));
                Assert.Equal("Images/noimg.png", site.Source("Thumbnail_Box/1/0"));
                Assert.Equal("00:07", site.Text("Thumbnail_Box/1/1"));

                // Hovering colours an item #FF426C80, and leaving resets it to transparent white.
                site.Do("enter Thumbnail_Box/1");
                Assert.Equal("#FF426C80", site.Get<StackPanel>("Thumbnail_Box/1").Background.ToString());
                // Clicking the second item seeks to its time of 7 s and plays.
                site.Do("leave Thumbnail_Box/1", "click Thumbnail_Box/1");
                Assert.Equal("#00FFFFFF", site.Get<StackPanel>("Thumbnail_Box/1").Background.ToString());
                Assert.Equal(Playing, site.Media.CurrentState);
                Assert.Equal(7, (int)site.Media.Position.TotalSeconds);

                // The strip hides itself when idle, and moving in then leaving the movie area
                // hides it straight away.
                Assert.True(site.Until(() => !site.Visible("Thumbnail_Box")));
                site.Do("move gridMovieArea", "leave gridMovieArea");
                Assert.False(site.Visible("Thumbnail_Box"));
            }
        }

        [Fact]
        public void WatermarkShowsWithItsPlaceAndOpacity()
        {
            // The full attribute set is given, since a mark lacking attributes yields a message
            // box and a hidden watermark instead, as RuleTests checks.
            string mark = "<WaterMarkConfig typevalue=\"Image\" text=\"\" bold=\"false\" itelic=\"false\" imagename=\"URL/wm.png\" halign=\"Left\" valign=\"Bottom\" opacity=\"0.3\"/>";
            using (Site site = new Site(Site.Info(Site.Play + mark)).Write("wm.png", "png").Start())
            {
                // Each attribute lands on the image: visibility, source, horizontal and vertical
                // alignment, and opacity.
                Image wm = site.Get<Image>("imgWaterMark");
                Assert.Equal(Visibility.Visible, wm.Visibility);
                Assert.Equal(site.Url + "wm.png", wm.Source.ToString());
                Assert.Equal(HorizontalAlignment.Left, wm.HorizontalAlignment);
                Assert.Equal(VerticalAlignment.Bottom, wm.VerticalAlignment);
                Assert.Equal(0.3, wm.Opacity);
            }
        }

        [Fact]
        public void SharePanelsCopyOpenAndShowTheQrCode()
        {
            // Html arrives XML-escaped and is shown unescaped in txtObj; LinkUrl is a path
            // relative to the site.
            string article = "<ArticleUrlInfo><Html>&lt;embed/&gt;</Html><LinkUrl>/watch?id=1</LinkUrl><TwiterUrl>URL/tw</TwiterUrl>"
                + "<FaceBookUrl>URL/fb</FaceBookUrl><QrCodeImageUrl>qr.png</QrCodeImageUrl></ArticleUrlInfo>";
            using (Site site = new Site(Site.Info(Site.Play + article)).Start())
            {
                Assert.Equal("<embed/>", site.Text("txtObj"));
                // The 0.4 waits let each panel finish appearing or disappearing, so this panel
                // reads as fully shown with opacity 1.
                site.Do("click btnSource", "wait 0.4");
                Assert.True(site.Visible("SourceListPanel"));
                Assert.Equal(1, site.Get<StackPanel>("SourceListPanel").Opacity);

                site.Do("click btnSourceLink", "wait 0.4");
                Assert.True(site.Visible("SourceLinkPanel"));
                Assert.False(site.Visible("SourceListPanel"));
                // The relative LinkUrl is joined to the site URL after its trailing slash is
                // trimmed, so no double slash appears.
                Assert.Equal(site.Url.TrimEnd('/') + "/watch?id=1", site.Text("txtCopy"));
                // Copy puts the link text on the clipboard and opens a message window, which
                // OKButton closes later.
                site.Do("click btnCopy");
                Assert.Equal(site.Text("txtCopy"), Plugin.Clipboard);
                Assert.Equal("[정보] 복사 하였습니다.", site.Text("MessageTextBlock"));
                site.Do("click OKButton", "click btnSourceViewClose", "wait 0.4");
                Assert.Empty(Plugin.Windows);
                Assert.False(site.Visible("SourcePanel"));

                // The Facebook button opens its URL in a new window (_blank), as recorded in
                // site.Log. The QR panel shows QrCodeImageUrl, and a click on the image closes it.
                site.Do("click btnSource", "click btnSourceFaceBook", "click btnSource", "click btnSourceQrCode", "wait 0.4");
                Assert.Contains("navigate: " + site.Url + "fb (_blank)", site.Log.ToString());
                Assert.Equal("qr.png", site.Source("QrCode_Image"));
                Assert.True(site.Visible("QrCodePanel"));
                site.Do("click QrCode_Image", "wait 0.4");
                Assert.False(site.Visible("QrCodePanel"));
            }
        }

        [Fact]
        public void ResumeStoresThePositionAndTheNextLoadPlaysFromIt()
        {
            // mvpKey names the cookie under which the play position is stored.
            using (Site site = new Site(Site.Info(Site.Play)).Start("InfoXmlPath=info.xml,mvpKey=m1"))
            {
                // After about 2.2 s of play the cookie holds 2, the whole seconds played.
                site.Do("click bigPlayButton", "wait 2.2");
                Assert.Equal("2", Plugin.Cookies["m1"]);

                // A reload with the same key starts playing by itself from the stored position or
                // later.
                site.Do("reload");
                Assert.Equal(Playing, site.Media.CurrentState);
                Assert.True(site.Media.Position.TotalSeconds >= 2);
            }
        }

        [Fact]
        public void PageScriptApi()
        {
            // No none.ism manifest is served, so the player reports Closed and position 0.
            using (Site site = new Site(Site.Info(Site.Play.Replace("main.ism", "none.ism"))).Start())
            {
                Assert.Equal("Closed", site.Js("PlayerState"));
                Assert.Equal(0, site.Js("GetPlayerPosition"));
                // SetClipBoardText cannot be called from page script under the Control name.
                Assert.Throws<MissingMemberException>(() => Plugin.CallScript("Control", "SetClipBoardText", "x"));

                site.Write("info.xml", Site.Info(Site.Play));
                // ChangeSource sends its first argument as the src query of the info request, and
                // true starts play at once.
                site.Js("ChangeSource", "b", "true");
                Assert.Equal(1, site.Requests("/info.xml?src=b"));
                Assert.Equal("Playing", site.Js("PlayerState"));
                // The script API sets and reads the position in whole seconds, and pauses and
                // resumes play.
                site.Js("SetPlayerPosition", "6");
                Assert.Equal(6, site.Js("GetPlayerPosition"));
                site.Js("PlayerPause");
                Assert.Equal("Paused", site.Js("PlayerState"));
                site.Js("StartPlay");
                Assert.Equal("Playing", site.Js("PlayerState"));
            }
        }

        [Fact]
        public void ViewLogIsAskedOncePerLoad()
        {
            // A ViewLogUrl makes the player request the log once for each loaded item.
            string info = "<ContentUrlInfo><ViewLogUrl>log.txt</ViewLogUrl></ContentUrlInfo>" + Site.Play;
            using (Site site = new Site(Site.Info(info)).Write("log.txt", "").Start())
            {
                // Starting, pausing and resuming within one load still leave a single log request.
                site.Do("click bigPlayButton", "click playPauseButton", "click playPauseButton");
                Assert.Equal(1, site.Requests("/log.txt"));

                // ChangeSource starts a new load, which asks for the log again.
                site.Js("ChangeSource", "", "true");
                Assert.Equal(2, site.Requests("/log.txt"));
            }
        }
    }
}
