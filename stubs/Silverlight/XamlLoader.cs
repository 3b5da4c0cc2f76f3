// Stand-in for the Silverlight runtime's XAML parser (Application.LoadComponent) and its data
// bindings. It builds a XAML file onto its code-behind object: elements, attributes with the
// conversions the control's files need, attached properties, property elements, content, names,
// resources, {StaticResource}, {Binding} and events joined to the code-behind's methods. What it
// cannot apply is an error that names it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows
{
    internal static class XamlLoader
    {
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        static readonly string[] PresentationNamespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Media",
            "System.Windows.Media.Animation", "System.Windows.Media.Imaging", "System.Windows.Shapes"
        };

        class Context
        {
            public object Component;
            public NameScope Scope = new NameScope();
            public List<object> Objects = new List<object>();
        }

        /// <summary>Reads "/Assembly;component/Path.xaml" from that assembly's resources and builds it onto component.</summary>
        public static void LoadComponent(object component, Uri uri)
        {
            string s = uri.OriginalString.TrimStart('/');
            int i = s.IndexOf(";component/");
            string path = s.Substring(i + ";component/".Length);
            Assembly asm = Assembly.Load(s.Substring(0, i));
            using (var stream = asm.GetManifestResourceStream(path))
            {
                if (stream == null)
                {
                    throw new InvalidOperationException("XAML not found: " + uri);
                }
                Context ctx = new Context { Component = component };
                Apply(ctx, component, XDocument.Load(stream).Root);
            }
        }

        /// <summary>Builds a template's content in a namescope of its own.</summary>
        public static object Build(XElement element, object component)
        {
            return Build(new Context { Component = component }, element);
        }

        static object Build(Context ctx, XElement element)
        {
            object obj = Activator.CreateInstance(ResolveType(element, element.Name));
            Apply(ctx, obj, element);
            return obj;
        }

        static Type ResolveType(XElement context, XName name)
        {
            string ns = name.NamespaceName;
            // Any namespace other than clr-namespace maps to these fixed .NET namespaces, and the
            // assembly= part of a clr-namespace is dropped; every loaded assembly is searched
            // instead. Silverlight loads the assembly the namespace names, so a type in an
            // assembly that is not yet loaded resolves there but throws here.
            IEnumerable<string> candidates = ns.StartsWith("clr-namespace:")
                ? new[] { ns.Substring("clr-namespace:".Length).Split(';')[0] + "." + name.LocalName }
                : PresentationNamespaces.Select(n => n + "." + name.LocalName);
            foreach (string full in candidates)
            {
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type t = a.GetType(full);
                    if (t != null)
                    {
                        return t;
                    }
                }
            }
            throw new InvalidOperationException("XAML: unknown element " + name + " in " + context.Name.LocalName);
        }

        static void Apply(Context ctx, object obj, XElement element)
        {
            DependencyObject d = obj as DependencyObject;
            if (d != null && d.scope == null)
            {
                d.scope = ctx.Scope;
            }
            FrameworkTemplate template = obj as FrameworkTemplate;
            if (template != null)
            {
                template.content = element.Elements().Single();
                template.component = ctx.Component;
            }
            ctx.Objects.Add(obj);
            foreach (XAttribute a in element.Attributes())
            {
                if (a.IsNamespaceDeclaration || a.Name == X + "Class" || a.Name == X + "Key")
                {
                    continue;
                }
                if (a.Name == X + "Name")
                {
                    ctx.Scope[a.Value] = obj;
                    if (obj is FrameworkElement)
                    {
                        ((FrameworkElement)obj).Name = a.Value;
                    }
                }
                else if (a.Name.LocalName.Contains("."))
                {
                    string[] parts = a.Name.LocalName.Split('.');
                    // The owner type of an attached property is looked up in the element's default
                    // namespace, and the attribute's prefix is ignored, unlike Silverlight, which
                    // resolves the owner through that prefix.
                    MethodInfo set = ResolveType(element, XName.Get(parts[0], element.GetDefaultNamespace().NamespaceName)).GetMethod("Set" + parts[1]);
                    if (set == null)
                    {
                        throw new InvalidOperationException("XAML: cannot set " + a.Name.LocalName);
                    }
                    set.Invoke(null, new[] { obj, Convert(ctx, a.Value, set.GetParameters()[1].ParameterType) });
                }
                else if (template == null || a.Name.LocalName == "TargetType")
                {
                    SetMember(ctx, obj, a.Name.LocalName, a.Value);
                }
            }
            if (template == null)
            {
                // Only child elements are read; text content such as <TextBlock>Hello</TextBlock>
                // is skipped here, while Silverlight's parser sets it as content.
                foreach (XElement child in element.Elements())
                {
                    if (child.Name.LocalName.Contains("."))
                    {
                        SetPropertyElement(ctx, obj, child);
                    }
                    else
                    {
                        ContentPropertyAttribute cp = obj.GetType().GetCustomAttribute<ContentPropertyAttribute>(true);
                        if (cp == null)
                        {
                            throw new InvalidOperationException("XAML: " + element.Name.LocalName + " takes no content");
                        }
                        AddOrSet(obj, obj.GetType().GetProperty(cp.Name), Build(ctx, child));
                    }
                }
            }
            ctx.Objects.Remove(obj);
        }

        static void SetPropertyElement(Context ctx, object obj, XElement element)
        {
            PropertyInfo p = obj.GetType().GetProperty(element.Name.LocalName.Split('.')[1]);
            if (p == null)
            {
                throw new InvalidOperationException("XAML: cannot set " + element.Name.LocalName);
            }
            foreach (XElement child in element.Elements())
            {
                object value = Build(ctx, child);
                ResourceDictionary resources = p.GetValue(obj) as ResourceDictionary;
                if (resources != null)
                {
                    resources[(string)child.Attribute(X + "Key") ?? (string)child.Attribute(X + "Name")] = value;
                }
                else
                {
                    AddOrSet(obj, p, value);
                }
            }
        }

        static void AddOrSet(object obj, PropertyInfo p, object value)
        {
            IList list = p.GetValue(obj) as IList;
            if (list != null && p.PropertyType != typeof(object))
            {
                list.Add(value);
            }
            else
            {
                p.SetValue(obj, value);
            }
        }

        static void SetMember(Context ctx, object obj, string name, string value)
        {
            EventInfo ev = obj.GetType().GetEvent(name);
            if (ev != null)
            {
                MethodInfo handler = ctx.Component.GetType().GetMethod(value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (handler == null)
                {
                    throw new InvalidOperationException("XAML: no method " + value + " for " + name);
                }
                ev.AddEventHandler(obj, Delegate.CreateDelegate(ev.EventHandlerType, ctx.Component, handler));
                return;
            }
            PropertyInfo p = obj.GetType().GetProperty(name);
            if (p == null || !p.CanWrite)
            {
                throw new InvalidOperationException("XAML: cannot set " + name + " on " + obj.GetType().Name);
            }
            if (value.StartsWith("{Binding"))
            {
                Binding b = new Binding((FrameworkElement)obj, p, value.Substring(8).TrimEnd('}'));
                DependencyObject d = (DependencyObject)obj;
                (d.bindings ?? (d.bindings = new List<Binding>())).Add(b);
            }
            else if (value.StartsWith("{StaticResource "))
            {
                p.SetValue(obj, FindResource(ctx, value.Substring(16).TrimEnd('}').Trim()));
            }
            else
            {
                p.SetValue(obj, Convert(ctx, value, p.PropertyType));
            }
        }

        static object FindResource(Context ctx, string key)
        {
            for (int i = ctx.Objects.Count - 1; i >= 0; i--)
            {
                FrameworkElement fe = ctx.Objects[i] as FrameworkElement;
                if (fe != null && fe.IsSet("Resources") && fe.Resources.ContainsKey(key))
                {
                    return fe.Resources[key];
                }
            }
            if (Application.Current.Resources.ContainsKey(key))
            {
                return Application.Current.Resources[key];
            }
            throw new InvalidOperationException("XAML: no resource " + key);
        }

        static object Convert(Context ctx, string s, Type t)
        {
            if (t == typeof(string) || t == typeof(object))
            {
                return s;
            }
            if (t == typeof(double) || t == typeof(double?))
            {
                return double.Parse(s, CultureInfo.InvariantCulture);
            }
            if (t == typeof(int))
            {
                return int.Parse(s, CultureInfo.InvariantCulture);
            }
            if (t == typeof(bool) || t == typeof(bool?))
            {
                return bool.Parse(s);
            }
            if (t.IsEnum)
            {
                return Enum.Parse(t, s);
            }
            if (t == typeof(Thickness))
            {
                return Thickness.Parse(s);
            }
            if (t == typeof(Brush))
            {
                return new SolidColorBrush(Color.Parse(s));
            }
            if (t == typeof(GridLength))
            {
                return GridLength.Parse(s);
            }
            if (t == typeof(Duration))
            {
                // Only TimeSpan text parses, so "Automatic" and "Forever" throw here, though
                // Silverlight accepts both for a Duration.
                return new Duration(TimeSpan.Parse(s, CultureInfo.InvariantCulture));
            }
            if (t == typeof(Cursor))
            {
                return typeof(Cursors).GetField(s).GetValue(null);
            }
            if (t == typeof(Type))
            {
                return ResolveType(null, XName.Get(s, "http://schemas.microsoft.com/winfx/2006/xaml/presentation"));
            }
            if (t == typeof(DependencyProperty))
            {
                Style style = (Style)ctx.Objects[ctx.Objects.Count - 2];
                return style.TargetType.GetField(s + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy).GetValue(null);
            }
            if (t == typeof(ImageSource))
            {
                return new BitmapImage(new Uri(s, UriKind.RelativeOrAbsolute));
            }
            // Any type not listed above throws, while Silverlight's parser converts many more
            // types from text, such as Point or Color.
            throw new InvalidOperationException("XAML: cannot convert '" + s + "' to " + t.Name);
        }
    }

    /// <summary>
    /// A {Binding}: Path (dotted) against ElementName or the inherited DataContext, taken when its
    /// element is loaded and again whenever a property on the path changes; Mode=TwoWay writes the
    /// element's changes back.
    /// </summary>
    internal class Binding
    {
        readonly FrameworkElement target;
        readonly PropertyInfo property;
        readonly string[] path;
        readonly string elementName;
        readonly bool twoWay;
        readonly List<DependencyObject> watched = new List<DependencyObject>();
        bool updating;

        public Binding(FrameworkElement target, PropertyInfo property, string text)
        {
            this.target = target;
            this.property = property;
            string pathText = "";
            foreach (string part in text.Split(',').Select(p => p.Trim()))
            {
                string[] kv = part.Split('=');
                if (kv.Length == 1)
                {
                    pathText = part;
                }
                else if (kv[0] == "Path")
                {
                    pathText = kv[1];
                }
                else if (kv[0] == "ElementName")
                {
                    elementName = kv[1];
                }
                else if (kv[0] == "Mode")
                {
                    twoWay = kv[1] == "TwoWay";
                }
                else
                {
                    // Other binding parameters, such as Converter or Source, throw here, though
                    // Silverlight's Binding accepts them.
                    throw new InvalidOperationException("XAML: binding cannot take " + part);
                }
            }
            path = pathText.Length == 0 ? new string[0] : pathText.Split('.');
            target.Changed += new Action<DependencyObject, string>(Target_Changed);
        }

        void Target_Changed(DependencyObject sender, string name)
        {
            if (name == "DataContext" && elementName == null)
            {
                Refresh();
            }
            else if (twoWay && !updating && name == property.Name && path.Length > 0)
            {
                object source = Walk(path.Length - 1);
                if (source != null)
                {
                    updating = true;
                    // Every change of the element's property is written back to the source at
                    // once; in Silverlight, a TextBox's Text binding writes back only when the box
                    // loses focus.
                    source.GetType().GetProperty(path[path.Length - 1]).SetValue(source, property.GetValue(target));
                    updating = false;
                }
            }
        }

        void Source_Changed(DependencyObject sender, string name)
        {
            if (!updating && path.Contains(name))
            {
                Refresh();
            }
        }

        object Walk(int steps)
        {
            object o = elementName != null ? target.FindName(elementName) : target.DataContext;
            for (int i = 0; i < steps && o != null; i++)
            {
                DependencyObject d = o as DependencyObject;
                if (d != null && !watched.Contains(d))
                {
                    watched.Add(d);
                    d.Changed += new Action<DependencyObject, string>(Source_Changed);
                }
                o = o.GetType().GetProperty(path[i]).GetValue(o);
            }
            return o;
        }

        public void Refresh()
        {
            if (!target.isLoaded)
            {
                return;
            }
            object value = Walk(path.Length);
            if (value is string && property.PropertyType == typeof(ImageSource))
            {
                value = new BitmapImage(new Uri((string)value, UriKind.RelativeOrAbsolute));
            }
            updating = true;
            // A value whose type does not fit the property makes SetValue throw here, while a
            // failed Silverlight binding leaves no exception for the page to catch.
            property.SetValue(target, value == null && property.PropertyType.IsValueType ? Activator.CreateInstance(property.PropertyType) : value);
            updating = false;
        }
    }
}
