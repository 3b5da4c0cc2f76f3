/*
 * Builds a throwaway site for one test in a temporary directory and drives the plug-in against it.
 * The constructor picks a free loopback port, resets the plug-in's shared cookie and clipboard
 * state, and writes a default info XML, manifest and poster. Start then creates a Host that serves
 * the directory on that port. The other helpers only work after Start, because they all go through
 * Host: they query UI elements, run commands, wait on conditions, count served requests and call
 * script. Dispose shuts the host and deletes the directory.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows;
using Browser;
using Microsoft.Web.Media.SmoothStreaming;
using Silverlight;

namespace SimpleSmoothStreaming.Tests
{
    /// <summary>A site the test writes, served by the browser host, with the plug-in started on it.</summary>
    sealed class Site : IDisposable
    {
        public readonly string Dir = Directory.CreateTempSubdirectory("sss").FullName;
        public readonly int Port;
        public readonly StringWriter Log = new StringWriter();
        public Host Host;

        public const string Play = "<PlayInfo><PlayMode>Vod</PlayMode><PlaySource>main.ism/Manifest</PlaySource><ThumNailSource>poster.png</ThumNailSource></PlayInfo>";

        public Site(string info, double seconds = 10)
        {
            // Binding to port 0 makes the OS choose a free loopback port. The listener is stopped
            // again so that the Host can bind that port itself.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            Port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            // Plugin is static, so these values carry over between tests unless they are reset for
            // each new site.
            Plugin.Cookies.Clear();
            Plugin.Clipboard = null;
            Plugin.HasClipboardData = true;
            Plugin.ClipboardAccepts = true;
            // A Site that takes no further Write calls still has an info file, a manifest for
            // main.ism and a poster, which is what Play points at.
            Write("info.xml", info).Manifest("main.ism/Manifest", seconds).Write("poster.png", "png");
        }

        /// <summary>An info XML with a status and the given parts.</summary>
        public static string Info(string parts, string status = "COMPLETE", string progress = "100")
        {
            return "<root><StatusInfo><Status>" + status + "</Status><Progress>" + progress + "</Progress><Memo/></StatusInfo>" + parts + "</root>";
        }

        public string Url
        {
            get { return "http://127.0.0.1:" + Port + "/"; }
        }

        public Site Write(string path, string text)
        {
            string file = Path.Combine(Dir, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // Every "URL/" in the content becomes this site's absolute base address, so files can
            // link to the chosen port.
            File.WriteAllText(file, text.Replace("URL/", Url));
            return this;
        }

        public Site Manifest(string path, double seconds)
        {
            // Duration is written in 100 ns ticks, so 10 seconds becomes 100000000. The invariant
            // culture stops a comma decimal separator from appearing.
            return Write(path, "<SmoothStreamingMedia MajorVersion=\"2\" Duration=\"" + (seconds * 10000000).ToString(CultureInfo.InvariantCulture) + "\"/>");
        }

        public Site Start(string initParams = "InfoXmlPath=info.xml?src={0}", Func<string, string> answer = null)
        {
            // The Host is created only once. Later Start calls reuse it, so their initParams and
            // answer are ignored.
            if (Host == null)
            {
                Host = new Host(Dir, initParams, Port, Log);
                Host.Site.Answer = answer;
            }
            Host.Start();
            return this;
        }

        public void Do(params string[] commands)
        {
            foreach (string c in commands)
            {
                Host.Execute(c);
            }
        }

        public T Get<T>(string address) where T : UIElement
        {
            return (T)Host.Find(address);
        }

        public SmoothStreamingMediaElement Media
        {
            get { return Get<SmoothStreamingMediaElement>("SmoothPlayer"); }
        }

        public bool Visible(string address)
        {
            return Host.Find(address).Visibility == Visibility.Visible;
        }

        public string Text(string address)
        {
            UIElement e = Host.Find(address);
            // Any element that is not a TextBlock is cast to TextBox, so other element types throw
            // InvalidCastException.
            return e is System.Windows.Controls.TextBlock ? ((System.Windows.Controls.TextBlock)e).Text : ((System.Windows.Controls.TextBox)e).Text;
        }

        public object ToolTip(string address)
        {
            return System.Windows.Controls.ToolTipService.GetToolTip(Host.Find(address));
        }

        public string Source(string address)
        {
            return Get<System.Windows.Controls.Image>(address).Source.ToString();
        }

        public bool Until(Func<bool> condition, double seconds = 5)
        {
            return Plugin.RunUntil(condition, seconds);
        }

        public int Requests(string pathAndQuery)
        {
            lock (Host.Site.Requests)
            {
                // The trailing space ends the match at the path, so "/info.xml?src=1" does not
                // also count "/info.xml?src=12".
                return Host.Site.Requests.Count(r => r.StartsWith("site: GET " + pathAndQuery + " "));
            }
        }

        public object Js(string member, params string[] args)
        {
            object result = Plugin.CallScript("Control", member, args);
            Plugin.Settle(5);
            return result;
        }

        public void Dispose()
        {
            if (Host != null)
            {
                Host.Dispose();
            }
            // Deletion is recursive and still runs when Start was never called.
            Directory.Delete(Dir, true);
        }
    }
}
