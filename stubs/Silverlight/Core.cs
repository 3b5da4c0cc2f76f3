// Stand-in for the Silverlight runtime (System.Windows): the property system and the plain value
// types the control uses. Every property keeps its value under its name, so XAML, styles and
// bindings reach any property the same way; a change is told to bindings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace System.Windows
{
    public class DependencyObject
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        internal NameScope scope;
        internal List<Binding> bindings;

        internal event Action<DependencyObject, string> Changed;

        public object GetValue(DependencyProperty dp)
        {
            object v;
            // Values are keyed by the property's name, so two properties registered under one name
            // share one value in this stub, while Silverlight keeps a separate value for each
            // DependencyProperty object.
            return values.TryGetValue(dp.Name, out v) ? v : dp.DefaultValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            Set(value, dp.Name);
        }

        internal bool IsSet(string name)
        {
            return values.ContainsKey(name);
        }

        internal T Get<T>(T defaultValue = default(T), [CallerMemberName] string name = null)
        {
            object v;
            return values.TryGetValue(name, out v) ? (T)v : defaultValue;
        }

        internal bool Set(object value, [CallerMemberName] string name = null)
        {
            object old;
            if (values.TryGetValue(name, out old) && Equals(old, value))
            {
                return false;
            }
            values[name] = value;
            if (Changed != null)
            {
                Changed(this, name);
            }
            return true;
        }
    }

    public class DependencyProperty
    {
        internal string Name;
        internal object DefaultValue;

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            // propertyType and ownerType are ignored, so SetValue takes a value of any type, where
            // Silverlight throws an ArgumentException for a value that does not fit the registered
            // type.
            DependencyProperty dp = new DependencyProperty();
            dp.Name = name;
            dp.DefaultValue = typeMetadata == null ? null : typeMetadata.DefaultValue;
            return dp;
        }
    }

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue)
        {
            DefaultValue = defaultValue;
        }

        public object DefaultValue { get; private set; }
    }

    /// <summary>The names of one XAML file (or one built template), as FindName sees them.</summary>
    internal class NameScope : Dictionary<string, object>
    {
    }

    public enum Visibility { Visible, Collapsed }

    public enum HorizontalAlignment { Left, Center, Right, Stretch }

    public enum VerticalAlignment { Top, Center, Bottom, Stretch }

    public enum TextWrapping { Wrap, NoWrap }

    public struct Point
    {
        public Point(double x, double y) : this()
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Thickness
    {
        public Thickness(double uniformLength) : this(uniformLength, uniformLength, uniformLength, uniformLength)
        {
        }

        public Thickness(double left, double top, double right, double bottom) : this()
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }

        internal static Thickness Parse(string text)
        {
            double[] n = Array.ConvertAll(text.Split(','), s => double.Parse(s, CultureInfo.InvariantCulture));
            switch (n.Length)
            {
                case 1: return new Thickness(n[0]);
                case 2: return new Thickness(n[0], n[1], n[0], n[1]);
                case 4: return new Thickness(n[0], n[1], n[2], n[3]);
            }
            throw new FormatException("Thickness: " + text);
        }
    }

    public struct Duration
    {
        readonly TimeSpan timeSpan;

        public Duration(TimeSpan timeSpan)
        {
            this.timeSpan = timeSpan;
        }

        public TimeSpan TimeSpan
        {
            get { return timeSpan; }
        }

        public override string ToString()
        {
            return timeSpan.ToString();
        }
    }

    public enum GridUnitType { Auto, Pixel, Star }

    public struct GridLength
    {
        public GridLength(double value, GridUnitType type) : this()
        {
            Value = value;
            GridUnitType = type;
        }

        public double Value { get; private set; }
        public GridUnitType GridUnitType { get; private set; }

        internal static GridLength Parse(string text)
        {
            if (text == "Auto")
            {
                return new GridLength(1, GridUnitType.Auto);
            }
            if (text.EndsWith("*"))
            {
                return new GridLength(text == "*" ? 1 : double.Parse(text.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
            }
            return new GridLength(double.Parse(text, CultureInfo.InvariantCulture), GridUnitType.Pixel);
        }
    }

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; internal set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; private set; }
        public T NewValue { get; private set; }
    }

    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        public ExceptionRoutedEventArgs(Exception errorException)
        {
            ErrorException = errorException;
        }

        public Exception ErrorException { get; private set; }
    }

    public enum MessageBoxResult { None = 0, OK = 1 }

    public static class MessageBox
    {
        /// <summary>The browser shows the box; the stand-in reports it to the host and the user's OK.</summary>
        public static MessageBoxResult Show(string messageText)
        {
            Silverlight.Plugin.Tell("message box: " + messageText);
            return MessageBoxResult.OK;
        }
    }
}
