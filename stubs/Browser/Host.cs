// Stand-in for the browser page that hosts the plug-in: it serves the site, starts the plug-in with
// the page's initParams, passes on what a user and the page's script do (one command a line) and
// prints what the screen shows. Nothing is drawn: `show` lists the visible elements.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using Microsoft.Web.Media.SmoothStreaming;
using Silverlight;

namespace Browser
{
    public class Host : IDisposable
    {
        readonly Dictionary<string, string> initParams = new Dictionary<string, string>();
        readonly TextWriter output;
        readonly int port;

        public readonly SiteServer Site;

        public Application App { get; private set; }

        /// <summary>initParams as the object tag gives them: "key=value,key=value".</summary>
        public Host(string siteDir, string initParamsText, int port, TextWriter output)
        {
            this.port = port;
            this.output = output;
            foreach (string pair in initParamsText.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                initParams[pair.Substring(0, eq).Trim()] = pair.Substring(eq + 1).Trim();
            }
            Site = new SiteServer(siteDir, port);
            Site.Logged += new Action<string>(Print);
            Plugin.Shown += new Action<string>(Print);
        }

        void Print(string line)
        {
            output.WriteLine(line);
        }

        /// <summary>The page loads (again): a fresh plug-in with the same initParams; the browser's cookies stay.</summary>
        public void Start()
        {
            App = Plugin.Start(typeof(SimpleSmoothStreaming.App), new Uri("http://127.0.0.1:" + port + "/SimpleSmoothStreaming.xap"), initParams);
            Plugin.Settle(10);
        }

        /// <summary>Runs one command; false for quit. A command that cannot be carried out throws.</summary>
        public bool Execute(string line)
        {
            string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0)
            {
                return true;
            }
            switch (w[0])
            {
                case "quit":
                    return false;
                case "show":
                    output.Write(Screen());
                    break;
                case "wait":
                    Plugin.Run(double.Parse(w[1], CultureInfo.InvariantCulture));
                    break;
                case "reload":
                    Start();
                    break;
                case "click":
                    UIElement target = Find(w[1]);
                    if (target is ButtonBase)
                    {
                        Plugin.Click((ButtonBase)target);
                    }
                    else
                    {
                        double x = w.Length > 2 ? double.Parse(w[2], CultureInfo.InvariantCulture) : 0;
                        Plugin.MouseDown(target, x);
                        Plugin.MouseUp(target, x);
                    }
                    break;
                case "close":
                    ChildWindow top = Plugin.Windows.LastOrDefault();
                    if (top == null)
                    {
                        throw new InvalidOperationException("no open window");
                    }
                    Plugin.CloseWindow(top);
                    break;
                case "move":
                    Plugin.MouseMove(Find(w[1]));
                    break;
                case "enter":
                    Plugin.MouseEnter(Find(w[1]));
                    break;
                case "leave":
                    Plugin.MouseLeave(Find(w[1]));
                    break;
                case "key":
                    // Sends a key press to the root visual without naming a key, whereas a real
                    // browser passes the pressed key to the element that has focus.
                    Plugin.KeyDown(App.RootVisual);
                    break;
                case "slide":
                    Plugin.Slide((RangeBase)Find(w[1]), double.Parse(w[2], CultureInfo.InvariantCulture));
                    break;
                case "js":
                    try
                    {
                        object result = Plugin.CallScript("Control", w[1], w.Skip(2).ToArray());
                        output.WriteLine("js: " + (result ?? "(no value)"));
                    }
                    catch (Exception ex)
                    {
                        output.WriteLine("js error: " + ex.Message);
                    }
                    break;
                default:
                    output.WriteLine("unknown command: " + w[0]);
                    return true;
            }
            Plugin.Settle(10);
            return true;
        }

        IEnumerable<UIElement> Roots
        {
            get { return Plugin.Windows.Reverse().Cast<UIElement>().Concat(new[] { App.RootVisual }); }
        }

        static IEnumerable<UIElement> Tree(UIElement e)
        {
            yield return e;
            foreach (UIElement c in Plugin.Children(e))
            {
                foreach (UIElement d in Tree(c))
                {
                    yield return d;
                }
            }
        }

        /// <summary>An element by x:Name (open windows first), or NAME/N for the N-th child element of NAME (NAME/N/M a level further).</summary>
        public UIElement Find(string address)
        {
            string[] parts = address.Split('/');
            UIElement e = Roots.SelectMany(Tree).OfType<FrameworkElement>().FirstOrDefault(f => f.Name == parts[0]);
            if (e == null)
            {
                throw new ArgumentException("no element " + parts[0]);
            }
            foreach (string n in parts.Skip(1))
            {
                e = Plugin.Children(e).ElementAt(int.Parse(n));
            }
            return e;
        }

        /// <summary>What the screen shows: the visible elements by depth, the open windows, the media elements.</summary>
        public string Screen()
        {
            StringBuilder sb = new StringBuilder();
            Describe(sb, App.RootVisual, 0);
            foreach (ChildWindow w in Plugin.Windows)
            {
                sb.AppendLine("window:");
                Describe(sb, w, 1);
            }
            foreach (SmoothStreamingMediaElement m in Tree(App.RootVisual).OfType<SmoothStreamingMediaElement>())
            {
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "media {0}: {1} {2:mm\\:ss\\.f} / {3:mm\\:ss} Volume={4} IsMuted={5} rate={6}",
                    m.Name, m.CurrentState, m.Position, m.NaturalDuration.TimeSpan, m.Volume, m.IsMuted, m.PlaybackRate));
            }
            return sb.ToString();
        }

        static void Describe(StringBuilder sb, UIElement e, int depth)
        {
            if (e == null || e.Visibility != Visibility.Visible)
            {
                return;
            }
            FrameworkElement f = (FrameworkElement)e;
            sb.Append(new string(' ', depth * 2)).Append(f.Name ?? "-").Append(' ').Append(e.GetType().Name);
            if (e is TextBlock)
            {
                sb.Append(" Text=\"" + ((TextBlock)e).Text + "\"");
            }
            if (e is TextBox)
            {
                sb.Append(" Text=\"" + ((TextBox)e).Text + "\"");
            }
            if (e is ContentControl && ((ContentControl)e).Content is string)
            {
                sb.Append(" Content=\"" + ((ContentControl)e).Content + "\"");
            }
            if (e is ToggleButton)
            {
                sb.Append(" IsChecked=" + ((ToggleButton)e).IsChecked);
            }
            if (e is RangeBase)
            {
                sb.Append(" Value=" + ((RangeBase)e).Value.ToString("0.###", CultureInfo.InvariantCulture));
            }
            if (e is Image && ((Image)e).Source != null)
            {
                sb.Append(" Source=" + ((Image)e).Source);
            }
            if (e.Opacity != 1)
            {
                sb.Append(" Opacity=" + e.Opacity.ToString(CultureInfo.InvariantCulture));
            }
            if (ToolTipService.GetToolTip(e) != null)
            {
                sb.Append(" ToolTip=\"" + ToolTipService.GetToolTip(e) + "\"");
            }
            if (e is Panel && f.Name == null && ((Panel)e).Background != null)
            {
                sb.Append(" Background=" + ((Panel)e).Background);
            }
            sb.AppendLine();
            foreach (UIElement c in Plugin.Children(e))
            {
                Describe(sb, c, depth + 1);
            }
        }

        public void Dispose()
        {
            Plugin.Shown -= new Action<string>(Print);
            Site.Dispose();
        }
    }
}
