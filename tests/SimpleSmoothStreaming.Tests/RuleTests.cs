/*
 * Covers the branches and error paths behind the jobs, using the same Site harness. These include
 * live versus on-demand layout, the StartPlay flag, malformed info and watermark input, every
 * progress polling outcome, the cookie retry limit, failing or interrupted movie ads, and
 * clipboard failures. Each test builds an info document from Site.Play plus the XML part under
 * test and starts the site. It then checks visible state, request counts, or what landed in
 * Plugin.Errors, Plugin.Windows and site.Log.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using Microsoft.Web.Media.SmoothStreaming;
using Silverlight;
using Xunit;

namespace SimpleSmoothStreaming.Tests
{
    /// <summary>The rules, branches and error paths the jobs rest on.</summary>
    public class RuleTests
    {
        const SmoothStreamingMediaElementState Playing = SmoothStreamingMediaElementState.Playing;
        /// <summary>
        /// Info prefix carrying a ProgressUrl, which puts the player into polling mode.
        /// </summary>
        const string Progress = "<ContentUrlInfo><ProgressUrl>URL/progress.xml</ProgressUrl></ContentUrlInfo>";

        [Fact]
        public void LiveHidesTheTimelineAndShowsTheLiveBadge()
        {
            // Replacing Vod with Live marks the item live: the timeline and both time texts hide,
            // and the live badge shows.
            using (Site site = new Site(Site.Info(Site.Play.Replace("Vod", "Live"))).Start())
            {
                Assert.False(site.Visible("timelineSlider"));
                Assert.False(site.Visible("currentTimeTextBlock"));
                Assert.False(site.Visible("totalTimeTextBlock"));
                Assert.True(site.Visible("imgLive"));
            }
        }

        [Fact]
        public void StartPlayTruePlaysAtOnceAndABadValueIsThePluginsError()
        {
            // StartPlay=true in the start parameters plays without a click.
            using (Site site = new Site(Site.Info(Site.Play)).Start("InfoXmlPath=info.xml,StartPlay=true"))
            {
                Assert.Equal(Playing, site.Media.CurrentState);
            }
            // StartPlay=yes does not parse as a boolean, and the FormatException reaches
            // Plugin.Errors as its only entry.
            using (Site site = new Site(Site.Info(Site.Play)).Start("InfoXmlPath=info.xml,StartPlay=yes"))
            {
                Assert.IsType<FormatException>(Plugin.Errors.Single());
            }
        }

        [Fact]
        public void BadXmlOrAWatermarkMissingAnAttributeGivesAMessageBox()
        {
            // An unclosed info document surfaces as a message box whose text starts with
            // createMovie, recorded in site.Log.
            using (Site site = new Site("<root><PlayInfo>").Start())
            {
                Assert.Contains("message box: createMovie : ", site.Log.ToString());
            }
            // A watermark with only typevalue and imagename lacks the other attributes, which
            // gives a setArticleUrl message box and leaves the watermark hidden.
            string mark = "<WaterMarkConfig typevalue=\"Image\" imagename=\"URL/wm.png\"/>";
            using (Site site = new Site(Site.Info(Site.Play + mark)).Start())
            {
                Assert.Contains("message box: setArticleUrl : ", site.Log.ToString());
                Assert.False(site.Visible("imgWaterMark"));
            }
        }

        [Fact]
        public void AWatermarkImageThatFailsIsHidden()
        {
            // none.png is never served and the opacity x does not parse, so the opacity falls back
            // to 0.05 and the failed image is hidden.
            string mark = "<WaterMarkConfig typevalue=\"Image\" text=\"\" bold=\"false\" itelic=\"false\" imagename=\"URL/none.png\" halign=\"Right\" valign=\"Top\" opacity=\"x\"/>";
            using (Site site = new Site(Site.Info(Site.Play + mark)).Start())
            {
                Assert.Equal(0.05, site.Get<Image>("imgWaterMark").Opacity);
                Assert.False(site.Visible("imgWaterMark"));
            }
        }

        [Fact]
        public void AWatermarkOpacityWithAPointIsReadTheSameUnderACommaCulture()
        {
            string mark = "<WaterMarkConfig typevalue=\"Image\" text=\"\" bold=\"false\" itelic=\"false\" imagename=\"URL/wm.png\" halign=\"Left\" valign=\"Bottom\" opacity=\"0.3\"/>";
            // Under de-DE a comma is the decimal separator, so reading 0.3 shows the opacity is
            // parsed without the current culture; finally restores the culture.
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                using (Site site = new Site(Site.Info(Site.Play + mark)).Write("wm.png", "png").Start())
                {
                    Assert.Equal(0.3, site.Get<Image>("imgWaterMark").Opacity);
                }
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ProgressErrorShowsTheMemoAndStopsPolling()
        {
            using (Site site = new Site(Site.Info(Progress, "RUNNING")))
            {
                // The poll answers ERROR at 40 with memo broken. The memo is shown after an info
                // prefix, and the percentage stays at 40%.
                site.Write("progress.xml", Site.Info("", "ERROR", "40").Replace("<Memo/>", "<Memo>broken</Memo>")).Start();
                Assert.Equal("정보 :broken", site.Text("InfoText"));
                Assert.Equal("40%", site.Text("pecentText"));
                // Over 5.5 s no further poll is sent, so ERROR ends polling, while the window
                // stays open.
                site.Do("wait 5.5");
                Assert.Equal(1, site.Requests("/progress.xml"));
                Assert.Single(Plugin.Windows);
            }
        }

        [Fact]
        public void AFailedProgressRequestShowsTheProblemAndStopsPolling()
        {
            // No progress.xml is written, so the poll fails with 404. The status text gets a
            // problem prefix plus the 404, and polling stops after that one request.
            using (Site site = new Site(Site.Info(Progress, "READY")).Start())
            {
                Assert.StartsWith("문제발생 :", site.Text("InfoText"));
                Assert.Contains("404", site.Text("InfoText"));
                site.Do("wait 5.5");
                Assert.Equal(1, site.Requests("/progress.xml"));
            }
        }

        [Fact]
        public void ASlowProgressAnswerIsNotAskedForAgainUntilItComes()
        {
            // Counts progress requests so that only the second one is delayed.
            int polls = 0;
            using (Site site = new Site(Site.Info(Progress, "RUNNING")).Write("progress.xml", Site.Info("", "RUNNING")))
            {
                site.Start("InfoXmlPath=info.xml", q =>
                {
                    if (q == "/progress.xml" && ++polls == 2)
                    {
                        // Holding the second answer for 6 s keeps the count at two over the 13 s
                        // wait, so no new poll goes out while one is still unanswered.
                        System.Threading.Thread.Sleep(6000);
                    }
                    return null;
                });
                site.Do("wait 13");
                Assert.Equal(2, site.Requests("/progress.xml"));
                Assert.Empty(Plugin.Errors);
            }
        }

        [Fact]
        public void ProgressWithoutAUrlShowsTheGivenStatusAndAsksNothing()
        {
            // An empty prefix means no ProgressUrl. The RUNNING 30 from the info is shown as
            // given, and over 5.5 s nothing beyond the info document is requested.
            using (Site site = new Site(Site.Info("", "RUNNING", "30")).Start())
            {
                Assert.Equal("진행중", site.Text("InfoText"));
                Assert.Equal(30, site.Get<ProgressBar>("Progress").Value);
                site.Do("wait 5.5");
                Assert.Empty(Plugin.Errors);
                Assert.Single(site.Host.Site.Requests);
            }
        }

        [Fact]
        public void ChangeSourceClosesTheProgressWindowAndItsAutoPlayRule()
        {
            // Started in RUNNING, so the progress window is open.
            using (Site site = new Site(Site.Info(Progress, "RUNNING")).Write("progress.xml", Site.Info("", "RUNNING")).Start())
            {
                Assert.Single(Plugin.Windows);
                site.Write("info.xml", Site.Info(Site.Play));
                // ChangeSource closes the window and loads src=a; a flag of no does not auto-play
                // and leaves Stopped.
                site.Js("ChangeSource", "a", "no");
                Assert.Empty(Plugin.Windows);
                Assert.Equal(1, site.Requests("/info.xml?src=a"));
                Assert.Equal("Stopped", site.Js("PlayerState"));

                // A flag of true plays; an empty flag also ends in Playing, and c is requested
                // exactly once.
                site.Js("ChangeSource", "b", "true");
                Assert.Equal("Playing", site.Js("PlayerState"));
                site.Js("ChangeSource", "c", "");
                Assert.Equal("Playing", site.Js("PlayerState"));
                Assert.Equal(1, site.Requests("/info.xml?src=c"));
            }
        }

        [Fact]
        public void TheCookieGateIsTriedOnlyOnce()
        {
            // Every answer carries the cookie script, yet the player retries only once: two
            // requests in all, the second with &k=v. No usable info arrives, so the total stays
            // 00:00.
            using (Site site = new Site(Site.Info(Site.Play)).Start("InfoXmlPath=info.xml?id=1", q => "x document.cookie='k=v'"))
            {
                Assert.Equal(2, site.Host.Site.Requests.Count);
                Assert.Equal(1, site.Requests("/info.xml?id=1&k=v"));
                Assert.Equal("00:00", site.Text("totalTimeTextBlock"));
            }
        }

        [Fact]
        public void AMovieAdThatFailsIsSkipped()
        {
            // The none.ism ad manifest is never registered, so the ad fails. The main video plays
            // instead, with the ad player hidden.
            string ads = "<Ad position=\"Begin\" typevalue=\"Movie\" timevalue=\"0\"><Path>URL/none.ism/Manifest</Path></Ad>";
            using (Site site = new Site(Site.Info(Site.Play + ads)).Start())
            {
                site.Do("click bigPlayButton");
                Assert.Equal(Playing, site.Media.CurrentState);
                Assert.False(site.Visible("AdSmoothPlayer"));
            }
        }

        [Fact]
        public void ChangeSourceDuringAMovieAdStopsTheAd()
        {
            string ads = "<Ad position=\"Begin\" typevalue=\"Movie\" timevalue=\"0\"><Path>URL/ad.ism/Manifest</Path></Ad>";
            using (Site site = new Site(Site.Info(Site.Play + ads)).Manifest("ad.ism/Manifest", 2).Start())
            {
                SmoothStreamingMediaElement ad = site.Get<SmoothStreamingMediaElement>("AdSmoothPlayer");
                site.Do("click bigPlayButton");
                Assert.True(site.Until(() => ad.CurrentState == Playing));
                site.Write("info.xml", Site.Info(Site.Play));
                // ChangeSource while the movie ad plays closes the ad player.
                site.Js("ChangeSource", "b", "true");
                Assert.Equal(SmoothStreamingMediaElementState.Closed, ad.CurrentState);

                // The new main video, paused by the click, is still paused 2.5 s later.
                site.Do("click playPauseButton", "wait 2.5");
                Assert.Equal(SmoothStreamingMediaElementState.Paused, site.Media.CurrentState);
            }
        }

        [Fact]
        public void NoThumbnailsDuringAnAdOrAfterTheEnd()
        {
            // A thumbnail at 0 and a Begin image ad; with a length of 1 the main video ends soon
            // after it starts.
            string parts = Site.Play + "<Thumnail><Path>t.png</Path><Time>0</Time></Thumnail>"
                + "<Ad position=\"Begin\" typevalue=\"Image\" timevalue=\"1\"><Path>ad.png</Path></Ad>";
            using (Site site = new Site(Site.Info(parts), 1).Start())
            {
                // While the image ad runs, moving over the movie area opens no thumbnails.
                site.Do("click bigPlayButton", "move gridMovieArea");
                Assert.False(site.Visible("Thumbnail_Box"));
                Assert.True(site.Until(() => site.Media.CurrentState == Playing));
                // 1.5 s after main play begins, the 1 s video has ended, and thumbnails stay
                // hidden then too.
                site.Do("wait 1.5", "move gridMovieArea");
                Assert.False(site.Visible("Thumbnail_Box"));
            }
        }

        [Fact]
        public void SetPlayerPositionBeforePlayingStartsThere()
        {
            using (Site site = new Site(Site.Info(Site.Play)).Start())
            {
                // Setting a position before any play starts play at that position.
                site.Js("SetPlayerPosition", "4");
                Assert.Equal(Playing, site.Media.CurrentState);
                Assert.Equal(4, site.Js("GetPlayerPosition"));
            }
        }

        [Fact]
        public void BeforeTheFirstPlayADragOrFourTimesStartsNothing()
        {
            using (Site site = new Site(Site.Info(Site.Play)).Start())
            {
                // Before the first play, sliding to 0.5 only moves the position to 5 s, half of
                // the 00:10 total, without starting play. 4x leaves the rate at 1.
                site.Do("slide timelineSlider 0.5", "click btn4x");
                Assert.Equal(SmoothStreamingMediaElementState.Stopped, site.Media.CurrentState);
                Assert.Equal(5, (int)site.Media.Position.TotalSeconds);
                Assert.Equal(1.0, site.Media.PlaybackRate);
            }
        }

        [Fact]
        public void CopyWithoutClipboardDataOrARefusedCopyTellsTheUser()
        {
            string article = "<ArticleUrlInfo><Html>h</Html></ArticleUrlInfo>";
            using (Site site = new Site(Site.Info(Site.Play + article)).Start())
            {
                // With the copy refused, the user sees the failure message, and OKButton closes it
                // before the next try.
                Plugin.ClipboardAccepts = false;
                site.Do("click btnObjCopy");
                Assert.Equal("[정보] 복사하지 못하였습니다.", site.Text("MessageTextBlock"));
                site.Do("click OKButton");
                // Without clipboard data the message carries an error prefix, and after both tries
                // nothing has reached the clipboard.
                Plugin.HasClipboardData = false;
                site.Do("click btnObjCopy");
                Assert.StartsWith("[복사기능에러]", site.Text("MessageTextBlock"));
                Assert.Null(Plugin.Clipboard);
            }
        }
    }
}
