// Stand-in for the Silverlight runtime (System.Windows): the element tree, its input events and the
// application object. Nothing is laid out or drawn: an element's size is its Width and Height, or
// else its parent's, and every transform is the identity.
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace System.Windows
{
    public class UIElement : DependencyObject
    {
        internal UIElement parent;
        internal bool isLoaded;

        public Visibility Visibility
        {
            get { return Get(Visibility.Visible); }
            set { Set(value); }
        }

        public double Opacity
        {
            get { return Get(1.0); }
            set { Set(value); }
        }

        public bool IsHitTestVisible
        {
            get { return Get(true); }
            set { Set(value); }
        }

        public event MouseEventHandler MouseEnter;
        public event MouseEventHandler MouseLeave;
        public event MouseEventHandler MouseMove;
        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event KeyEventHandler KeyDown;

        /// <summary>The elements drawn inside this one, in order.</summary>
        internal virtual IEnumerable<UIElement> VisualChildren
        {
            get { yield break; }
        }

        public GeneralTransform TransformToVisual(UIElement visual)
        {
            return new GeneralTransform();
        }

        internal void AddChild(UIElement child)
        {
            child.parent = this;
            if (isLoaded)
            {
                child.LoadTree();
            }
        }

        /// <summary>Joins this element and all below it to the live tree: bindings take their values, Loaded is raised.</summary>
        internal void LoadTree()
        {
            isLoaded = true;
            if (bindings != null)
            {
                foreach (Binding b in bindings)
                {
                    b.Refresh();
                }
            }
            FrameworkElement fe = this as FrameworkElement;
            if (fe != null)
            {
                fe.RaiseLoaded();
            }
            foreach (UIElement child in new List<UIElement>(VisualChildren))
            {
                child.LoadTree();
            }
        }

        internal void RaiseMouse(string kind, MouseEventArgs e)
        {
            switch (kind)
            {
                case "enter": if (MouseEnter != null) MouseEnter(this, e); break;
                case "leave": if (MouseLeave != null) MouseLeave(this, e); break;
                case "move": if (MouseMove != null) MouseMove(this, e); break;
                case "down": if (MouseLeftButtonDown != null) MouseLeftButtonDown(this, (MouseButtonEventArgs)e); break;
                case "up": if (MouseLeftButtonUp != null) MouseLeftButtonUp(this, (MouseButtonEventArgs)e); break;
            }
        }

        internal void RaiseKeyDown(KeyEventArgs e)
        {
            if (KeyDown != null)
            {
                KeyDown(this, e);
            }
        }
    }

    public class FrameworkElement : UIElement
    {
        public string Name
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public DependencyObject Parent
        {
            get { return parent; }
        }

        public double Width
        {
            get { return Get(double.NaN); }
            set { Set(value); }
        }

        public double Height
        {
            get { return Get(double.NaN); }
            set { Set(value); }
        }

        public double ActualWidth
        {
            get { return Actual(Width, e => e.ActualWidth, Application.Current.Host.Content.ActualWidth); }
        }

        public double ActualHeight
        {
            get { return Actual(Height, e => e.ActualHeight, Application.Current.Host.Content.ActualHeight); }
        }

        double Actual(double own, Func<FrameworkElement, double> ofParent, double ofPlugin)
        {
            if (!double.IsNaN(own))
            {
                return own;
            }
            FrameworkElement p = parent as FrameworkElement;
            return p != null ? ofParent(p) : ofPlugin;
        }

        public Thickness Margin
        {
            get { return Get<Thickness>(); }
            set { Set(value); }
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get { return Get(HorizontalAlignment.Stretch); }
            set { Set(value); }
        }

        public VerticalAlignment VerticalAlignment
        {
            get { return Get(VerticalAlignment.Stretch); }
            set { Set(value); }
        }

        public Cursor Cursor
        {
            get { return Get<Cursor>(); }
            set { Set(value); }
        }

        /// <summary>Inherited: an element without its own DataContext takes its parent's.</summary>
        public object DataContext
        {
            get
            {
                FrameworkElement p = parent as FrameworkElement;
                return IsSet("DataContext") || p == null ? Get<object>() : p.DataContext;
            }
            set { Set(value); }
        }

        public ResourceDictionary Resources
        {
            get
            {
                ResourceDictionary r = Get<ResourceDictionary>();
                if (r == null)
                {
                    r = new ResourceDictionary();
                    Set(r);
                }
                return r;
            }
        }

        public Style Style
        {
            get { return Get<Style>(); }
            set
            {
                Set(value);
                foreach (Setter s in value.Setters)
                {
                    // Setters are written as local values, so they overwrite any value the element
                    // already had. In Silverlight, a value set locally on the element wins over a
                    // style setter.
                    GetType().GetProperty(s.Property.Name).SetValue(this, s.Value);
                }
            }
        }

        /// <summary>Finds a name in the namescope of the XAML file or template this element belongs to.</summary>
        public object FindName(string name)
        {
            for (UIElement e = this; e != null; e = e.parent)
            {
                if (e.scope != null)
                {
                    object found;
                    return e.scope.TryGetValue(name, out found) ? found : null;
                }
            }
            return null;
        }

        public event RoutedEventHandler Loaded;

        public event EventHandler LayoutUpdated
        {
            add { Silverlight.Plugin.layoutUpdated.Add(Tuple.Create(this, value)); }
            remove { Silverlight.Plugin.layoutUpdated.Remove(Tuple.Create(this, value)); }
        }

        internal void RaiseLoaded()
        {
            if (Loaded != null)
            {
                Loaded(this, new RoutedEventArgs { OriginalSource = this });
            }
        }
    }

    public class SilverlightHost
    {
        internal SilverlightHost()
        {
            Content = new Content();
        }

        /// <summary>The address of the plug-in's .xap, which the page's object tag names.</summary>
        public Uri Source { get; internal set; }

        public Content Content { get; private set; }
    }

    public class StartupEventArgs : EventArgs
    {
        internal StartupEventArgs(IDictionary<string, string> initParams)
        {
            InitParams = initParams;
        }

        public IDictionary<string, string> InitParams { get; private set; }
    }

    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            ExceptionObject = ex;
            Handled = handled;
        }

        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class Application
    {
        UIElement rootVisual;

        public Application()
        {
            Host = new SilverlightHost();
            Resources = new ResourceDictionary();
            Current = this;
        }

        public static Application Current { get; private set; }

        public SilverlightHost Host { get; private set; }

        public ResourceDictionary Resources { get; private set; }

        public event StartupEventHandler Startup;

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>Setting it shows the control: its tree is loaded (bindings, Loaded).</summary>
        public UIElement RootVisual
        {
            get { return rootVisual; }
            set
            {
                rootVisual = value;
                // Each set here replaces the root and loads the new tree again, while Silverlight
                // lets the root visual be set only once.
                rootVisual.LoadTree();
            }
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.LoadComponent(component, resourceLocator);
        }

        internal void RaiseStartup(IDictionary<string, string> initParams)
        {
            if (Startup != null)
            {
                Startup(this, new StartupEventArgs(initParams));
            }
        }

        internal bool RaiseUnhandledException(Exception ex)
        {
            ApplicationUnhandledExceptionEventArgs e = new ApplicationUnhandledExceptionEventArgs(ex, false);
            if (UnhandledException != null)
            {
                UnhandledException(this, e);
            }
            return e.Handled;
        }
    }
}

namespace System.Windows.Interop
{
    /// <summary>The plug-in's area on the page.</summary>
    public class Content
    {
        bool isFullScreen;

        internal Content()
        {
            // The plug-in area is a fixed 640 by 360 here, and only internal code changes it. In
            // Silverlight these report the plug-in's real size on the page.
            ActualWidth = 640;
            ActualHeight = 360;
        }

        public double ActualWidth { get; internal set; }
        public double ActualHeight { get; internal set; }

        public bool IsFullScreen
        {
            get { return isFullScreen; }
            set
            {
                // Any caller may switch full screen on here. Silverlight turns it on only from a
                // handler of a user's input, such as a click or key press, and ignores the request
                // otherwise.
                if (isFullScreen != value)
                {
                    isFullScreen = value;
                    Silverlight.Plugin.Tell(value ? "full screen" : "full screen left");
                    if (FullScreenChanged != null)
                    {
                        FullScreenChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        public event EventHandler FullScreenChanged;
    }
}

namespace System.Windows.Input
{
    public class MouseEventArgs : RoutedEventArgs
    {
        internal Point position;

        /// <summary>There is no layout, so the point is the same in every element.</summary>
        public Point GetPosition(UIElement relativeTo)
        {
            return position;
        }
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
        public bool Handled { get; set; }
    }

    public class KeyEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public sealed class Cursor
    {
        internal Cursor(string name)
        {
            Name = name;
        }

        internal string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public static class Cursors
    {
        public static readonly Cursor Arrow = new Cursor("Arrow");
        public static readonly Cursor Hand = new Cursor("Hand");
    }
}
