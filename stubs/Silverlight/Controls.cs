// Stand-in for the Silverlight runtime (System.Windows.Controls and .Primitives) and for the
// Silverlight SDK's ChildWindow: the controls the control's XAML and code use, with the members
// they use. Templates and styles are built by the XAML loader.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}

namespace System.Windows
{
    public class ResourceDictionary : Dictionary<object, object>
    {
    }

    [ContentProperty("Setters")]
    public class Style
    {
        public Style()
        {
            Setters = new List<Setter>();
        }

        public Type TargetType { get; set; }
        public List<Setter> Setters { get; private set; }
    }

    public class Setter
    {
        public DependencyProperty Property { get; set; }
        public object Value { get; set; }
    }

    /// <summary>A template keeps its XAML and builds it anew, in a namescope of its own, for each use.</summary>
    public abstract class FrameworkTemplate
    {
        internal System.Xml.Linq.XElement content;
        internal object component;

        internal FrameworkElement Build()
        {
            return (FrameworkElement)XamlLoader.Build(content, component);
        }
    }

    public class DataTemplate : FrameworkTemplate
    {
        public DependencyObject LoadContent()
        {
            return Build();
        }
    }
}

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }

    public static class ToolTipService
    {
        public static void SetToolTip(DependencyObject element, object value)
        {
            element.Set(value, "ToolTipService.ToolTip");
        }

        public static object GetToolTip(DependencyObject element)
        {
            return element.Get<object>(null, "ToolTipService.ToolTip");
        }
    }

    public class ControlTemplate : FrameworkTemplate
    {
        public Type TargetType { get; set; }
    }

    public class Control : FrameworkElement
    {
        public static readonly DependencyProperty TemplateProperty =
            DependencyProperty.Register("Template", typeof(ControlTemplate), typeof(Control), null);

        internal FrameworkElement templateRoot;

        public ControlTemplate Template
        {
            get { return Get<ControlTemplate>(); }
            // Setting a template builds its tree at once and makes it a child. Silverlight instead
            // applies a template later, when the control is laid out, and accepts a null template,
            // which this setter does not.
            set
            {
                Set(value);
                templateRoot = value.Build();
                AddChild(templateRoot);
            }
        }

        /// <summary>
        /// Only the control's own value counts here, with a default of true. In Silverlight, a
        /// disabled parent also disables the controls inside it.
        /// </summary>
        public bool IsEnabled
        {
            get { return Get(true); }
            set { Set(value); }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get
            {
                if (templateRoot != null)
                {
                    yield return templateRoot;
                }
            }
        }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        public object Content
        {
            get { return Get<object>(); }
            set
            {
                Set(value);
                if (value is UIElement)
                {
                    AddChild((UIElement)value);
                }
            }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get
            {
                foreach (UIElement e in base.VisualChildren)
                {
                    yield return e;
                }
                if (Content is UIElement)
                {
                    yield return (UIElement)Content;
                }
            }
        }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        public UIElement Content
        {
            get { return Get<UIElement>(); }
            set
            {
                Set(value);
                AddChild(value);
            }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get
            {
                if (Content != null)
                {
                    yield return Content;
                }
            }
        }
    }

    /// <summary>Children of a panel: adding one joins it to the tree.</summary>
    public class UIElementCollection : Collection<UIElement>
    {
        readonly UIElement owner;

        internal UIElementCollection(UIElement owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            owner.AddChild(item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].parent = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (UIElement e in this)
            {
                e.parent = null;
            }
            base.ClearItems();
        }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public Panel()
        {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; private set; }

        public Brush Background
        {
            get { return Get<Brush>(); }
            set { Set(value); }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return Children; }
        }
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation
        {
            get { return Get(Orientation.Vertical); }
            set { Set(value); }
        }
    }

    public class RowDefinition
    {
        public GridLength Height { get; set; }
    }

    public class ColumnDefinition
    {
        public GridLength Width { get; set; }
    }

    public class Grid : Panel
    {
        public Grid()
        {
            RowDefinitions = new List<RowDefinition>();
            ColumnDefinitions = new List<ColumnDefinition>();
        }

        public List<RowDefinition> RowDefinitions { get; private set; }
        public List<ColumnDefinition> ColumnDefinitions { get; private set; }

        public static void SetRow(FrameworkElement element, int value)
        {
            element.Set(value, "Grid.Row");
        }

        public static void SetColumn(FrameworkElement element, int value)
        {
            element.Set(value, "Grid.Column");
        }

        public static void SetColumnSpan(FrameworkElement element, int value)
        {
            element.Set(value, "Grid.ColumnSpan");
        }
    }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        public UIElement Child
        {
            get { return Get<UIElement>(); }
            set
            {
                Set(value);
                AddChild(value);
            }
        }

        public Brush Background
        {
            get { return Get<Brush>(); }
            set { Set(value); }
        }

        public Thickness Padding
        {
            get { return Get<Thickness>(); }
            set { Set(value); }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get
            {
                if (Child != null)
                {
                    yield return Child;
                }
            }
        }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text
        {
            get { return Get(""); }
            set { Set(value); }
        }

        public Brush Foreground
        {
            get { return Get<Brush>(); }
            set { Set(value); }
        }

        public double FontSize
        {
            get { return Get(11.0); }
            set { Set(value); }
        }

        public FontFamily FontFamily
        {
            get { return Get<FontFamily>(); }
            set { Set(value); }
        }

        public TextWrapping TextWrapping
        {
            get { return Get(TextWrapping.NoWrap); }
            set { Set(value); }
        }
    }

    public class TextBox : Control
    {
        public string Text
        {
            get { return Get(""); }
            set { Set(value); }
        }

        public bool IsReadOnly
        {
            get { return Get(false); }
            set { Set(value); }
        }
    }

    /// <summary>An image: setting Source fetches it (see Silverlight.Plugin.FetchImage); one that cannot be had raises ImageFailed.</summary>
    public class Image : FrameworkElement
    {
        public ImageSource Source
        {
            get { return Get<ImageSource>(); }
            set
            {
                if (Set(value) && value is System.Windows.Media.Imaging.BitmapImage)
                {
                    Silverlight.Plugin.FetchImage(this, ((System.Windows.Media.Imaging.BitmapImage)value).UriSource);
                }
            }
        }

        public Stretch Stretch
        {
            get { return Get(Stretch.Uniform); }
            set { Set(value); }
        }

        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;

        internal void RaiseImageFailed(Exception error)
        {
            if (ImageFailed != null)
            {
                ImageFailed(this, new ExceptionRoutedEventArgs(error) { OriginalSource = this });
            }
        }
    }

    public class Button : System.Windows.Controls.Primitives.ButtonBase
    {
    }

    /// <summary>
    /// Minimum and Maximum keep RangeBase's defaults of 0 and 1 here, while Silverlight's Slider
    /// defaults Maximum to 10.
    /// </summary>
    public class Slider : System.Windows.Controls.Primitives.RangeBase
    {
    }

    /// <summary>
    /// Minimum and Maximum keep RangeBase's defaults of 0 and 1 here, while Silverlight's
    /// ProgressBar defaults Maximum to 100.
    /// </summary>
    public class ProgressBar : System.Windows.Controls.Primitives.RangeBase
    {
    }

    public class ItemCollection : List<object>
    {
    }

    public class ItemsControl : Control
    {
        public ItemsControl()
        {
            Items = new ItemCollection();
        }

        public ItemCollection Items { get; private set; }

        public DataTemplate ItemTemplate
        {
            get { return Get<DataTemplate>(); }
            set { Set(value); }
        }

        public IEnumerable ItemsSource
        {
            get { return Get<IEnumerable>(); }
            // The items are copied once, when the source is set. Unlike in Silverlight, later
            // changes to an observable source are not followed, the items get no generated
            // visuals, and a null source is not accepted.
            set
            {
                Set(value);
                Items.Clear();
                foreach (object item in value)
                {
                    Items.Add(item);
                }
                OnItemsChanged();
            }
        }

        protected virtual void OnItemsChanged()
        {
        }
    }

    /// <summary>
    /// Stand-in for the Silverlight SDK's ChildWindow: Show opens it over the control (the host lists
    /// the open windows), Close asks Closing and then closes, DialogResult closes it.
    /// </summary>
    public class ChildWindow : ContentControl
    {
        bool? dialogResult;

        public bool? DialogResult
        {
            get { return dialogResult; }
            set
            {
                dialogResult = value;
                Close();
            }
        }

        public event EventHandler<CancelEventArgs> Closing;

        public event EventHandler Closed;

        public void Show()
        {
            if (!Silverlight.Plugin.windows.Contains(this))
            {
                Silverlight.Plugin.windows.Add(this);
                Silverlight.Plugin.Tell("window opened: " + GetType().Name);
                LoadTree();
            }
        }

        public void Close()
        {
            if (!Silverlight.Plugin.windows.Contains(this))
            {
                return;
            }
            CancelEventArgs e = new CancelEventArgs();
            if (Closing != null)
            {
                Closing(this, e);
            }
            if (!e.Cancel)
            {
                Silverlight.Plugin.windows.Remove(this);
                Silverlight.Plugin.Tell("window closed: " + GetType().Name);
                if (Closed != null)
                {
                    Closed(this, EventArgs.Empty);
                }
            }
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        /// <summary>A user's click: nothing happens on a disabled button.</summary>
        internal virtual void OnClick()
        {
            if (IsEnabled && Click != null)
            {
                Click(this, new RoutedEventArgs { OriginalSource = this });
            }
        }
    }

    public class ToggleButton : ButtonBase
    {
        public bool? IsChecked
        {
            get { return Get<bool?>(false); }
            set { Set(value); }
        }

        internal override void OnClick()
        {
            if (IsEnabled)
            {
                IsChecked = IsChecked != true;
            }
            base.OnClick();
        }
    }

    public class RangeBase : Control
    {
        public double Minimum
        {
            get { return Get(0.0); }
            set
            {
                Set(value);
                Value = Value;
            }
        }

        public double Maximum
        {
            get { return Get(1.0); }
            set
            {
                Set(value);
                Value = Value;
            }
        }

        /// <summary>Kept within Minimum and Maximum; each change raises ValueChanged.</summary>
        public double Value
        {
            get { return Get(0.0); }
            set
            {
                double old = Value;
                double v = Math.Max(Minimum, Math.Min(Maximum, value));
                if (Set(v) && ValueChanged != null)
                {
                    ValueChanged(this, new RoutedPropertyChangedEventArgs<double>(old, v) { OriginalSource = this });
                }
            }
        }

        public event RoutedPropertyChangedEventHandler<double> ValueChanged;
    }

    public class DragStartedEventArgs : RoutedEventArgs
    {
        public DragStartedEventArgs(double horizontalOffset, double verticalOffset)
        {
            HorizontalOffset = horizontalOffset;
            VerticalOffset = verticalOffset;
        }

        public double HorizontalOffset { get; private set; }
        public double VerticalOffset { get; private set; }
    }

    public class DragCompletedEventArgs : RoutedEventArgs
    {
        public DragCompletedEventArgs(double horizontalChange, double verticalChange, bool canceled)
        {
            HorizontalChange = horizontalChange;
            VerticalChange = verticalChange;
            Canceled = canceled;
        }

        public double HorizontalChange { get; private set; }
        public double VerticalChange { get; private set; }
        public bool Canceled { get; private set; }
    }

    public delegate void DragStartedEventHandler(object sender, DragStartedEventArgs e);

    public delegate void DragCompletedEventHandler(object sender, DragCompletedEventArgs e);

    public class Thumb : Control
    {
        public event DragStartedEventHandler DragStarted;
        public event DragCompletedEventHandler DragCompleted;

        /// <summary>
        /// DragStarted always reports offsets of 0 and 0, and DragCompleted reports a change of 0
        /// and 0 and not canceled. Silverlight reports the pointer's actual offsets and movement.
        /// </summary>
        internal void RaiseDragStarted()
        {
            if (DragStarted != null)
            {
                DragStarted(this, new DragStartedEventArgs(0, 0) { OriginalSource = this });
            }
        }

        internal void RaiseDragCompleted()
        {
            if (DragCompleted != null)
            {
                DragCompleted(this, new DragCompletedEventArgs(0, 0, false) { OriginalSource = this });
            }
        }
    }
}
