// Stand-in for the Silverlight plug-in itself: what the browser's plug-in does for the control and
// what the page around it keeps. It starts an Application with initParams, runs the one UI thread
// (posted work, DispatcherTimers, a frame about 30 times a second with CompositionTarget.Rendering
// and then LayoutUpdated), turns an exception that escapes a handler into
// Application.UnhandledException and else into the plug-in's error, and lets the host program and
// the tests raise a user's input and the page's script calls. The browser's cookies and clipboard
// outlive a start.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace Silverlight
{
    public static class Plugin
    {
        static readonly object gate = new object();
        static readonly List<Action> queue = new List<Action>();
        static int generation;
        static int busy;
        static DateTime nextFrame;
        internal static readonly HttpClient http = new HttpClient();
        internal static readonly List<DispatcherTimer> timers = new List<DispatcherTimer>();
        internal static readonly List<EventHandler> rendering = new List<EventHandler>();
        internal static readonly List<Tuple<FrameworkElement, EventHandler>> layoutUpdated = new List<Tuple<FrameworkElement, EventHandler>>();
        internal static readonly List<ChildWindow> windows = new List<ChildWindow>();
        internal static readonly Dictionary<string, object> scriptable = new Dictionary<string, object>();

        /// <summary>The browser's cookies, by name.</summary>
        public static readonly Dictionary<string, string> Cookies = new Dictionary<string, string>();

        /// <summary>What the page's window.clipboardData last took; null when it took nothing.</summary>
        public static string Clipboard;

        /// <summary>Whether the browser's window has clipboardData, as Internet Explorer's had.</summary>
        public static bool HasClipboardData = true;

        /// <summary>What clipboardData.setData answers.</summary>
        public static bool ClipboardAccepts = true;

        /// <summary>The plug-in's errors since the last start: exceptions no handler took.</summary>
        public static readonly List<Exception> Errors = new List<Exception>();

        /// <summary>What the browser shows by itself: message boxes, windows, new windows, clipboard writes, errors.</summary>
        public static event Action<string> Shown;

        public static IEnumerable<ChildWindow> Windows
        {
            get { return windows.ToArray(); }
        }

        /// <summary>Starts a fresh plug-in: clean UI state, a new Application of appType with its Startup.</summary>
        public static Application Start(Type appType, Uri source, IDictionary<string, string> initParams)
        {
            lock (gate)
            {
                generation++;
                queue.Clear();
            }
            timers.Clear();
            rendering.Clear();
            layoutUpdated.Clear();
            windows.Clear();
            scriptable.Clear();
            Errors.Clear();
            Application app = (Application)Activator.CreateInstance(appType);
            app.Host.Source = source;
            Guard(delegate { app.RaiseStartup(initParams); });
            return app;
        }

        internal static void Tell(string text)
        {
            if (Shown != null)
            {
                Shown(text);
            }
        }

        /// <summary>Runs an action on the UI thread; an exception that escapes becomes the plug-in's error.</summary>
        internal static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                if (ex is TargetInvocationException && ex.InnerException != null)
                {
                    ex = ex.InnerException;
                }
                if (Application.Current == null || !Application.Current.RaiseUnhandledException(ex))
                {
                    Errors.Add(ex);
                    Tell("plug-in error: " + ex.GetType().Name + ": " + ex.Message);
                }
            }
        }

        /// <summary>Runs work off the UI thread and then its result on the UI thread, unless a new start came between.</summary>
        internal static void Background<T>(Func<Task<T>> work, Action<T, Exception> done)
        {
            int gen;
            lock (gate)
            {
                gen = generation;
                busy++;
            }
            Task.Run(async delegate
            {
                T result = default(T);
                Exception error = null;
                try
                {
                    result = await work();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                lock (gate)
                {
                    busy--;
                    if (gen == generation)
                    {
                        queue.Add(delegate { done(result, error); });
                    }
                    Monitor.PulseAll(gate);
                }
            });
        }

        /// <summary>Raises an action on the UI thread once the time has passed (a one-shot timer).</summary>
        internal static void After(TimeSpan delay, Action action)
        {
            DispatcherTimer t = new DispatcherTimer { Interval = delay };
            t.Tick += delegate
            {
                t.Stop();
                action();
            };
            t.Start();
        }

        /// <summary>Runs the UI thread for that many seconds.</summary>
        public static void Run(double seconds)
        {
            RunUntil(null, seconds);
        }

        /// <summary>Runs the UI thread until the condition holds or the time is up; tells whether it held.</summary>
        public static bool RunUntil(Func<bool> condition, double seconds)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                Action[] work;
                lock (gate)
                {
                    work = queue.ToArray();
                    queue.Clear();
                }
                foreach (Action a in work)
                {
                    Guard(a);
                }
                DateTime now = DateTime.UtcNow;
                foreach (DispatcherTimer t in timers.ToArray())
                {
                    if (t.IsEnabled && t.due <= now)
                    {
                        t.due = now + t.Interval;
                        Guard(t.RaiseTick);
                    }
                }
                if (now >= nextFrame)
                {
                    nextFrame = now.AddMilliseconds(33);
                    foreach (EventHandler h in rendering.ToArray())
                    {
                        Guard(delegate { h(null, EventArgs.Empty); });
                    }
                    foreach (Tuple<FrameworkElement, EventHandler> l in layoutUpdated.ToArray())
                    {
                        Guard(delegate { l.Item2(l.Item1, EventArgs.Empty); });
                    }
                }
                if (condition != null && condition())
                {
                    return true;
                }
                if (DateTime.UtcNow >= end)
                {
                    return false;
                }
                lock (gate)
                {
                    if (queue.Count == 0)
                    {
                        Monitor.Wait(gate, 10);
                    }
                }
            }
        }

        /// <summary>Runs the UI thread until no download is under way and no work is waiting (at most the given seconds).</summary>
        public static bool Settle(double seconds)
        {
            return RunUntil(delegate
            {
                lock (gate)
                {
                    return busy == 0 && queue.Count == 0;
                }
            }, seconds);
        }

        #region Input
        /// <summary>A user's click on a button.</summary>
        public static void Click(ButtonBase button)
        {
            Guard(button.OnClick);
        }

        /// <summary>A user's click on the close button (X) in a window's title bar: its Close, which Closing may cancel.</summary>
        public static void CloseWindow(ChildWindow window)
        {
            Guard(window.Close);
        }

        /// <summary>The left mouse button pressed at x in the element: MouseLeftButtonDown bubbles up until Handled.</summary>
        public static void MouseDown(UIElement element, double x)
        {
            Bubble(element, "down", new MouseButtonEventArgs { OriginalSource = element, position = new Point(x, 0) });
        }

        public static void MouseUp(UIElement element, double x)
        {
            Bubble(element, "up", new MouseButtonEventArgs { OriginalSource = element, position = new Point(x, 0) });
        }

        public static void MouseMove(UIElement element)
        {
            Bubble(element, "move", new MouseEventArgs { OriginalSource = element });
        }

        /// <summary>MouseEnter and MouseLeave are raised on the element alone.</summary>
        public static void MouseEnter(UIElement element)
        {
            Guard(delegate { element.RaiseMouse("enter", new MouseEventArgs { OriginalSource = element }); });
        }

        public static void MouseLeave(UIElement element)
        {
            Guard(delegate { element.RaiseMouse("leave", new MouseEventArgs { OriginalSource = element }); });
        }

        /// <summary>A key pressed on the element: KeyDown bubbles up until Handled.</summary>
        public static void KeyDown(UIElement element)
        {
            KeyEventArgs e = new KeyEventArgs { OriginalSource = element };
            Guard(delegate
            {
                for (UIElement u = element; u != null && !e.Handled; u = u.parent)
                {
                    u.RaiseKeyDown(e);
                }
            });
        }

        static void Bubble(UIElement element, string kind, MouseEventArgs e)
        {
            MouseButtonEventArgs b = e as MouseButtonEventArgs;
            Guard(delegate
            {
                for (UIElement u = element; u != null && (b == null || !b.Handled); u = u.parent)
                {
                    u.RaiseMouse(kind, e);
                }
            });
        }

        /// <summary>The user drags a slider to a value: by its template's thumb where it has one.</summary>
        public static void Slide(RangeBase slider, double value)
        {
            Thumb thumb = Descendants(slider).OfType<Thumb>().FirstOrDefault();
            if (thumb != null)
            {
                Guard(thumb.RaiseDragStarted);
            }
            Guard(delegate { slider.Value = value; });
            if (thumb != null)
            {
                Guard(thumb.RaiseDragCompleted);
            }
        }

        /// <summary>The elements drawn inside one, in order.</summary>
        public static IEnumerable<UIElement> Children(UIElement element)
        {
            return element.VisualChildren;
        }

        static IEnumerable<UIElement> Descendants(UIElement element)
        {
            foreach (UIElement c in element.VisualChildren)
            {
                yield return c;
                foreach (UIElement d in Descendants(c))
                {
                    yield return d;
                }
            }
        }
        #endregion

        #region Page script
        /// <summary>
        /// Page script calling a member of a registered object: only members marked [ScriptableMember]
        /// of a [ScriptableType], with the script's strings converted to the parameters' types.
        /// </summary>
        public static object CallScript(string objectName, string member, params string[] args)
        {
            object target;
            MethodInfo m = null;
            if (scriptable.TryGetValue(objectName, out target) && target.GetType().IsDefined(typeof(ScriptableTypeAttribute), true))
            {
                m = target.GetType().GetMethods().FirstOrDefault(x => x.Name == member && x.IsDefined(typeof(ScriptableMemberAttribute), true));
            }
            if (m == null)
            {
                throw new MissingMemberException("script: " + objectName + "." + member + " is not scriptable");
            }
            ParameterInfo[] ps = m.GetParameters();
            object[] values = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                values[i] = i < args.Length ? Convert.ChangeType(args[i], ps[i].ParameterType, System.Globalization.CultureInfo.InvariantCulture) : null;
            }
            object result = null;
            Guard(delegate { result = m.Invoke(target, values); });
            return result;
        }
        #endregion

        /// <summary>
        /// Fetches an image for its element: a relative address first from the control's packaged
        /// resources, else from the site; ImageFailed when it cannot be had. Nothing is decoded.
        /// </summary>
        internal static void FetchImage(Image image, Uri uri)
        {
            if (uri == null)
            {
                return;
            }
            if (!uri.IsAbsoluteUri && Application.Current.GetType().Assembly.GetManifestResourceInfo(uri.OriginalString.TrimStart('/')) != null)
            {
                return;
            }
            Uri address = uri.IsAbsoluteUri ? uri : new Uri(Application.Current.Host.Source, uri);
            Background(async delegate
            {
                using (HttpResponseMessage r = await http.GetAsync(address))
                {
                    r.EnsureSuccessStatusCode();
                }
                return true;
            }, delegate(bool ok, Exception error)
            {
                System.Windows.Media.Imaging.BitmapImage now = image.Source as System.Windows.Media.Imaging.BitmapImage;
                if (error != null && now != null && now.UriSource == uri)
                {
                    image.RaiseImageFailed(error);
                }
            });
        }
    }
}
