/*
 * On startup, shows a Player built from the host page's init parameters as the application's root
 * visual.
 */
using System.Windows;

namespace SimpleSmoothStreaming
{
    public class App : Application
    {
        public App()
        {
            this.Startup += new StartupEventHandler(this.Application_Startup);
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            this.RootVisual = new Player(e.InitParams);
        }
    }
}
