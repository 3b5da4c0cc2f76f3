// Stand-in for the Silverlight runtime's timers (System.Windows.Threading), its HTML bridge to the
// page (System.Windows.Browser) and its WebClient (System.Net), with the members the control calls.
// The page's cookies and clipboard are the browser's, kept in Silverlight.Plugin; a download runs
// off the UI thread and its result is raised on it.
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace System.Windows.Threading
{
    public class DispatcherTimer
    {
        internal DateTime due;

        public TimeSpan Interval { get; set; }

        public bool IsEnabled
        {
            get { return Silverlight.Plugin.timers.Contains(this); }
        }

        public event EventHandler Tick;

        public void Start()
        {
            due = DateTime.UtcNow + Interval;
            if (!IsEnabled)
            {
                Silverlight.Plugin.timers.Add(this);
            }
        }

        public void Stop()
        {
            Silverlight.Plugin.timers.Remove(this);
        }

        internal void RaiseTick()
        {
            if (Tick != null)
            {
                Tick(this, EventArgs.Empty);
            }
        }
    }
}

namespace System.Windows.Browser
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ScriptableTypeAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event)]
    public sealed class ScriptableMemberAttribute : Attribute
    {
    }

    public class ScriptObject
    {
        public virtual object GetProperty(string name)
        {
            return null;
        }

        public virtual void SetProperty(string name, object value)
        {
        }

        public virtual object Invoke(string name, params object[] args)
        {
            throw new InvalidOperationException("script: no method " + name);
        }
    }

    /// <summary>The window's clipboardData: setData("text", t) puts t on the browser's clipboard.</summary>
    internal class ClipboardData : ScriptObject
    {
        public override object Invoke(string name, params object[] args)
        {
            if (name != "setData")
            {
                return base.Invoke(name, args);
            }
            if (Silverlight.Plugin.ClipboardAccepts)
            {
                Silverlight.Plugin.Clipboard = (string)args[1];
                Silverlight.Plugin.Tell("clipboard: " + args[1]);
            }
            return Silverlight.Plugin.ClipboardAccepts;
        }
    }

    public class HtmlWindow : ScriptObject
    {
        public override object GetProperty(string name)
        {
            return name == "clipboardData" && Silverlight.Plugin.HasClipboardData ? new ClipboardData() : null;
        }

        /// <summary>The browser opens the address; the host tells it.</summary>
        public void Navigate(Uri navigateToUri, string target)
        {
            Silverlight.Plugin.Tell("navigate: " + navigateToUri + " (" + target + ")");
        }
    }

    public class HtmlDocument : ScriptObject
    {
        /// <summary>document.cookie = "k=v;expires=...": stores k, or removes it for an expiry in the past.</summary>
        public override void SetProperty(string name, object value)
        {
            if (name != "cookie")
            {
                return;
            }
            string[] parts = ((string)value).Split(';');
            int eq = parts[0].IndexOf('=');
            string key = parts[0].Substring(0, eq).Trim();
            string expires = parts.Skip(1).Select(p => p.Trim()).FirstOrDefault(p => p.StartsWith("expires="));
            if (expires != null && DateTime.Parse(expires.Substring(8), System.Globalization.CultureInfo.InvariantCulture).ToUniversalTime() < DateTime.UtcNow)
            {
                Silverlight.Plugin.Cookies.Remove(key);
            }
            else
            {
                Silverlight.Plugin.Cookies[key] = parts[0].Substring(eq + 1);
            }
        }

        /// <summary>document.cookie as the browser reads it: "k1=v1; k2=v2".</summary>
        public string Cookies
        {
            get { return string.Join("; ", Silverlight.Plugin.Cookies.Select(c => c.Key + "=" + c.Value)); }
        }
    }

    public static class HtmlPage
    {
        static readonly HtmlWindow window = new HtmlWindow();
        static readonly HtmlDocument document = new HtmlDocument();

        public static HtmlWindow Window
        {
            get { return window; }
        }

        public static HtmlDocument Document
        {
            get { return document; }
        }

        /// <summary>Makes the object's scriptable members callable from page script under that name.</summary>
        public static void RegisterScriptableObject(string scriptKey, object instance)
        {
            Silverlight.Plugin.scriptable[scriptKey] = instance;
        }
    }
}

namespace System.Net
{
    public class DownloadStringCompletedEventArgs : AsyncCompletedEventArgs
    {
        readonly string result;

        internal DownloadStringCompletedEventArgs(string result, Exception error) : base(error, false, null)
        {
            this.result = result;
        }

        public string Result
        {
            get
            {
                RaiseExceptionIfNecessary();
                return result;
            }
        }
    }

    public delegate void DownloadStringCompletedEventHandler(object sender, DownloadStringCompletedEventArgs e);

    /// <summary>
    /// Silverlight's WebClient: a relative address is taken from the site the plug-in came from
    /// (against its .xap URL, query kept); DownloadStringCompleted comes on the UI thread with
    /// Result, or with Error, a WebException, for a failure or a status that is not a success.
    /// </summary>
    public class WebClient
    {
        public event DownloadStringCompletedEventHandler DownloadStringCompleted;

        public void DownloadStringAsync(Uri address)
        {
            Uri absolute = address.IsAbsoluteUri ? address : new Uri(Application.Current.Host.Source, address);
            Silverlight.Plugin.Background(async delegate
            {
                using (System.Net.Http.HttpResponseMessage r = await Silverlight.Plugin.http.GetAsync(absolute))
                {
                    if (!r.IsSuccessStatusCode)
                    {
                        throw new WebException("The remote server returned an error: (" + (int)r.StatusCode + ") " + r.ReasonPhrase + ".");
                    }
                    return await r.Content.ReadAsStringAsync();
                }
            }, delegate(string text, Exception error)
            {
                if (error != null && !(error is WebException))
                {
                    error = new WebException(error.Message, error);
                }
                if (DownloadStringCompleted != null)
                {
                    DownloadStringCompleted(this, new DownloadStringCompletedEventArgs(text, error));
                }
            });
        }
    }
}
