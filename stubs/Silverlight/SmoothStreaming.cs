// Stand-in for the IIS Smooth Streaming client's SmoothStreamingMediaElement: a player that decodes
// nothing and keeps a clock. Setting SmoothStreamingSource downloads the manifest and reads its
// length (SmoothStreamingMedia Duration in TimeScale units, 10,000,000 a second when absent);
// Position runs in real time, times the rate, while Playing, and stops at the end with MediaEnded.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace Microsoft.Web.Media.SmoothStreaming
{
    public enum SmoothStreamingMediaElementState
    {
        Closed, Opening, Buffering, Playing, Paused, Stopped
    }

    public class SmoothStreamingMediaElement : Control
    {
        static readonly double[] rates = { 0.25, 0.5, 0.75, 1.0, 4.0, 8.0 };
        int opening;
        TimeSpan position;
        DateTime playedAt;
        double rate = 1.0;
        bool ended;

        public SmoothStreamingMediaElement()
        {
            NaturalDuration = new Duration(TimeSpan.Zero);
            System.Windows.Media.CompositionTarget.Rendering += new EventHandler(Frame);
        }

        public event EventHandler ManifestReady;
        public event RoutedEventHandler MediaOpened;
        public event RoutedEventHandler MediaEnded;
        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;
        public event RoutedEventHandler CurrentStateChanged;

        public bool AutoPlay
        {
            get { return Get(true); }
            set { Set(value); }
        }

        public double Volume
        {
            get { return Get(0.5); }
            set { Set(value); }
        }

        public bool IsMuted
        {
            get { return Get(false); }
            set { Set(value); }
        }

        public Duration NaturalDuration { get; private set; }

        public SmoothStreamingMediaElementState CurrentState
        {
            get { return Get(SmoothStreamingMediaElementState.Closed); }
        }

        /// <summary>The rates it plays, ascending: normal speed at index 3, 4x at index 4.</summary>
        public IList<double> SupportedPlaybackRates
        {
            get { return rates; }
        }

        public double PlaybackRate
        {
            get { return rate; }
        }

        public Uri SmoothStreamingSource
        {
            get { return Get<Uri>(); }
            set
            {
                Set(value);
                int thisOpening = ++opening;
                position = TimeSpan.Zero;
                rate = 1.0;
                NaturalDuration = new Duration(TimeSpan.Zero);
                if (value == null)
                {
                    SetState(SmoothStreamingMediaElementState.Closed);
                    return;
                }
                SetState(SmoothStreamingMediaElementState.Opening);
                System.Net.WebClient wc = new System.Net.WebClient();
                wc.DownloadStringCompleted += delegate(object sender, System.Net.DownloadStringCompletedEventArgs e)
                {
                    if (thisOpening == opening)
                    {
                        Opened(e);
                    }
                };
                wc.DownloadStringAsync(value);
            }
        }

        void Opened(System.Net.DownloadStringCompletedEventArgs e)
        {
            TimeSpan length;
            try
            {
                XElement media = XDocument.Parse(e.Result).Root;
                if (media.Name.LocalName != "SmoothStreamingMedia")
                {
                    throw new FormatException("not a Smooth Streaming manifest");
                }
                double timeScale = media.Attribute("TimeScale") == null ? 10000000 : double.Parse(media.Attribute("TimeScale").Value, CultureInfo.InvariantCulture);
                length = TimeSpan.FromSeconds(double.Parse(media.Attribute("Duration").Value, CultureInfo.InvariantCulture) / timeScale);
            }
            catch (Exception ex)
            {
                SetState(SmoothStreamingMediaElementState.Closed);
                if (MediaFailed != null)
                {
                    MediaFailed(this, new ExceptionRoutedEventArgs(ex) { OriginalSource = this });
                }
                return;
            }
            NaturalDuration = new Duration(length);
            ended = false;
            SetState(SmoothStreamingMediaElementState.Stopped);
            if (ManifestReady != null)
            {
                ManifestReady(this, EventArgs.Empty);
            }
            if (MediaOpened != null)
            {
                MediaOpened(this, new RoutedEventArgs { OriginalSource = this });
            }
            if (AutoPlay)
            {
                Play();
            }
        }

        public TimeSpan Position
        {
            get
            {
                if (CurrentState != SmoothStreamingMediaElementState.Playing)
                {
                    return position;
                }
                TimeSpan p = position + TimeSpan.FromTicks((long)((DateTime.UtcNow - playedAt).Ticks * rate));
                return p > NaturalDuration.TimeSpan ? NaturalDuration.TimeSpan : p;
            }
            set
            {
                position = value < TimeSpan.Zero ? TimeSpan.Zero : value > NaturalDuration.TimeSpan ? NaturalDuration.TimeSpan : value;
                playedAt = DateTime.UtcNow;
                ended = false;
            }
        }

        public void Play()
        {
            SmoothStreamingMediaElementState s = CurrentState;
            if (s == SmoothStreamingMediaElementState.Stopped || s == SmoothStreamingMediaElementState.Paused)
            {
                playedAt = DateTime.UtcNow;
                // Playing starts at once and the state never passes through Buffering, which the
                // real element enters while it downloads media.
                SetState(SmoothStreamingMediaElementState.Playing);
            }
        }

        public void Pause()
        {
            if (CurrentState == SmoothStreamingMediaElementState.Playing)
            {
                position = Position;
                SetState(SmoothStreamingMediaElementState.Paused);
            }
        }

        public void SetPlaybackRate(double playbackRate)
        {
            position = Position;
            playedAt = DateTime.UtcNow;
            rate = playbackRate;
        }

        void SetState(SmoothStreamingMediaElementState state)
        {
            if (Set(state, "CurrentState") && CurrentStateChanged != null)
            {
                CurrentStateChanged(this, new RoutedEventArgs { OriginalSource = this });
            }
        }

        /// <summary>Each frame: at the end the clock stops and MediaEnded is raised once.</summary>
        void Frame(object sender, EventArgs e)
        {
            if (CurrentState == SmoothStreamingMediaElementState.Playing && !ended && Position >= NaturalDuration.TimeSpan)
            {
                ended = true;
                position = NaturalDuration.TimeSpan;
                SetState(SmoothStreamingMediaElementState.Paused);
                if (MediaEnded != null)
                {
                    MediaEnded(this, new RoutedEventArgs { OriginalSource = this });
                }
            }
        }
    }
}

namespace ControlLibrary
{
    using System.Windows.Input;

    /// <summary>
    /// Stand-in for the third-party cover-flow carousel: one element per item from ItemTemplate,
    /// with the item as its DataContext; a press on an item's element selects it, and the press and
    /// the release go on to the control.
    /// </summary>
    public class CoverFlowControl : ItemsControl
    {
        readonly List<FrameworkElement> elements = new List<FrameworkElement>();

        public int SelectedIndex
        {
            get { return Get(-1); }
            set
            {
                Set(value);
                Set(value >= 0 && value < Items.Count ? Items[value] : null, "SelectedItem");
            }
        }

        public object SelectedItem
        {
            get { return Get<object>(); }
            set { SelectedIndex = Items.IndexOf(value); }
        }

        protected override void OnItemsChanged()
        {
            elements.Clear();
            foreach (object item in Items)
            {
                FrameworkElement e = (FrameworkElement)ItemTemplate.LoadContent();
                e.DataContext = item;
                e.MouseLeftButtonDown += new MouseButtonEventHandler(Item_MouseLeftButtonDown);
                elements.Add(e);
                AddChild(e);
            }
            SelectedIndex = -1;
        }

        void Item_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SelectedIndex = elements.IndexOf((FrameworkElement)sender);
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return elements; }
        }
    }
}
