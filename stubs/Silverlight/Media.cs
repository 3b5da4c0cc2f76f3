// Stand-in for the Silverlight runtime (System.Windows.Media, .Imaging, .Animation and
// System.Windows.Shapes): brushes, images, the frame clock and storyboards. Nothing is drawn; a
// storyboard sets its animations' end values and tells when its Duration has passed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Markup;

namespace System.Windows.Media
{
    public enum Stretch { None, Fill, Uniform, UniformToFill }

    public class ImageSource : DependencyObject
    {
    }

    public class Brush : DependencyObject
    {
    }

    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        internal static Color Parse(string text)
        {
            if (text.StartsWith("#"))
            {
                uint v = uint.Parse(text.Substring(1), NumberStyles.HexNumber);
                return FromArgb(text.Length == 7 ? (byte)255 : (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            }
            // Names are looked up on this stub's Colors, which has only Black, White and
            // Transparent. Silverlight's Colors also has names such as Red and Blue. Any other
            // name makes GetProperty give null, and the call throws.
            return (Color)typeof(Colors).GetProperty(text).GetValue(null);
        }

        public override string ToString()
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        }
    }

    public static class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }

        public override string ToString()
        {
            return Color.ToString();
        }
    }

    public class FontFamily
    {
        public FontFamily(string familyName)
        {
            Source = familyName;
        }

        public string Source { get; private set; }
    }

    public class GeneralTransform
    {
        /// <summary>There is no layout: every element is at the same place, so the point stays as it is.</summary>
        public Point Transform(Point point)
        {
            return point;
        }
    }

    public static class VisualTreeHelper
    {
        public static DependencyObject GetParent(DependencyObject reference)
        {
            UIElement e = reference as UIElement;
            return e == null ? null : e.parent;
        }
    }

    public static class CompositionTarget
    {
        /// <summary>Raised once a frame, about 30 times a second, before LayoutUpdated.</summary>
        public static event EventHandler Rendering
        {
            add { Silverlight.Plugin.rendering.Add(value); }
            remove { Silverlight.Plugin.rendering.Remove(value); }
        }
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage : ImageSource
    {
        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; set; }

        public override string ToString()
        {
            return UriSource == null ? "" : UriSource.OriginalString;
        }
    }
}

namespace System.Windows.Media.Animation
{
    public class Timeline : DependencyObject
    {
        public Duration Duration
        {
            // Silverlight's default is Duration.Automatic, which a DoubleAnimation takes as one
            // second. Here every Timeline, a Storyboard too, gets one second.
            get { return Get(new Duration(TimeSpan.FromSeconds(1))); }
            set { Set(value); }
        }
    }

    public class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }
    }

    /// <summary>
    /// Begin sets each animation's target property (found by Storyboard.TargetName in the
    /// storyboard's namescope) to To, and raises Completed once the longest Duration has passed;
    /// Stop cancels a Completed still to come.
    /// </summary>
    [ContentProperty("Children")]
    public class Storyboard : Timeline
    {
        int run;

        public Storyboard()
        {
            Children = new List<Timeline>();
        }

        public List<Timeline> Children { get; private set; }

        public event EventHandler Completed;

        public static void SetTargetName(Timeline element, string name)
        {
            element.Set(name, "Storyboard.TargetName");
        }

        public static void SetTargetProperty(Timeline element, string path)
        {
            element.Set(path, "Storyboard.TargetProperty");
        }

        public void Begin()
        {
            int thisRun = ++run;
            TimeSpan longest = TimeSpan.Zero;
            foreach (DoubleAnimation a in Children)
            {
                object target;
                scope.TryGetValue(a.Get<string>(null, "Storyboard.TargetName"), out target);
                if (a.To.HasValue)
                {
                    target.GetType().GetProperty(a.Get<string>(null, "Storyboard.TargetProperty")).SetValue(target, a.To.Value);
                }
                if (a.Duration.TimeSpan > longest)
                {
                    longest = a.Duration.TimeSpan;
                }
            }
            Silverlight.Plugin.After(longest, delegate
            {
                if (thisRun == run && Completed != null)
                {
                    Completed(this, EventArgs.Empty);
                }
            });
        }

        public void Stop()
        {
            // Stop only cancels the pending Completed, and the To values that Begin set stay in
            // place. Silverlight's Stop also returns animated properties to their values from
            // before the storyboard.
            run++;
        }
    }
}

namespace System.Windows.Shapes
{
    using System.Windows.Media;

    public class Shape : FrameworkElement
    {
        public Brush Fill
        {
            get { return Get<Brush>(); }
            set { Set(value); }
        }
    }

    public class Rectangle : Shape
    {
    }
}

namespace System.Windows.Ink
{
    /// <summary>The control's files import this namespace and use nothing from it.</summary>
    internal class InkNamespace
    {
    }
}
