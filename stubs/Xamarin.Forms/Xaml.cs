// Stand-in for Xamarin.Forms (not available here): the run-time XAML loader and XAML attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : Attribute
    {
        public ExportRendererAttribute(Type handler, Type target)
        {
            Handler = handler;
            Target = target;
        }

        public Type Handler { get; }
        public Type Target { get; }
    }

}

namespace Xamarin.Forms.Xaml
{
    [Flags]
    public enum XamlCompilationOptions { Skip = 1, Compile = 2 }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions)
        {
            XamlCompilationOptions = xamlCompilationOptions;
        }

        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }

    public static class Extensions
    {
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            // This stub looks only for a manifest resource named after the calling type's full
            // name plus .xaml, whereas Xamarin.Forms finds the resource through XamlResourceId
            // attributes.
            string resource = callingType.FullName + ".xaml";
            using (Stream stream = callingType.Assembly.GetManifestResourceStream(resource))
            {
                if (stream == null)
                {
                    throw new XamlParseException($"{resource}: embedded XAML not found in {callingType.Assembly.GetName().Name}");
                }
                new XamlLoader(resource, view, callingType).Load(XDocument.Load(stream, LoadOptions.SetLineInfo).Root);
            }
            return view;
        }
    }

    class XamlLoader
    {
        const string FormsNs = "http://xamarin.com/schemas/2014/forms";
        const string XNs = "http://schemas.microsoft.com/winfx/2009/xaml";

        readonly string _xamlName;
        readonly object _root;
        readonly Type _rootType;
        readonly Dictionary<string, object> _names = new Dictionary<string, object>();

        public XamlLoader(string xamlName, object root, Type rootType)
        {
            _xamlName = xamlName;
            _root = root;
            _rootType = rootType;
        }

        public void Load(XElement element)
        {
            Fill(_root, element);
            if (_root is Element rootElement)
            {
                rootElement._names = _names;
            }
        }

        #region Elements

        object Create(XElement element)
        {
            Type type = ResolveType(element.Name.NamespaceName, element.Name.LocalName, element);
            object obj;
            try
            {
                obj = Activator.CreateInstance(type);
            }
            catch (Exception e)
            {
                throw Error($"cannot create {type.FullName}", element, e.InnerException ?? e);
            }
            Fill(obj, element);
            return obj;
        }

        void Fill(object obj, XElement element)
        {
            foreach (XAttribute attribute in element.Attributes())
            {
                SetAttribute(obj, attribute);
            }
            foreach (XElement child in element.Elements())
            {
                if (child.Name.LocalName.Contains('.'))
                {
                    SetPropertyElement(obj, child);
                }
                else
                {
                    AddContent(obj, Create(child), child);
                }
            }
        }

        void SetPropertyElement(object obj, XElement element)
        {
            string name = element.Name.LocalName.Substring(element.Name.LocalName.LastIndexOf('.') + 1);
            PropertyInfo property = FindProperty(obj.GetType(), name) ?? throw Error($"property {name} not found on {obj.GetType().Name}", element);
            foreach (XElement child in element.Elements())
            {
                object value = Create(child);
                if (property.GetValue(obj) is IList list && !(value is IList))
                {
                    list.Add(value);
                }
                else
                {
                    property.SetValue(obj, value);
                }
            }
        }

        void AddContent(object obj, object value, XElement element)
        {
            PropertyInfo property = ContentProperty(obj, element);
            if (property.GetValue(obj) is IList list && typeof(IEnumerable).IsAssignableFrom(property.PropertyType) && property.PropertyType != typeof(string))
            {
                list.Add(value);
            }
            else
            {
                property.SetValue(obj, value);
            }
        }

        PropertyInfo ContentProperty(object obj, XElement element)
        {
            string name = obj.GetType().GetCustomAttribute<ContentPropertyAttribute>(true)?.Name;
            return (name == null ? null : FindProperty(obj.GetType(), name)) ?? throw Error($"{obj.GetType().Name} takes no content", element);
        }

        #endregion


        #region Attributes

        void SetAttribute(object obj, XAttribute attribute)
        {
            string name = attribute.Name.LocalName;
            if (attribute.IsNamespaceDeclaration)
            {
                return;
            }
            // Only x:Name has an effect in this stub; x:Key, x:Arguments and the other x:
            // attributes are dropped without a trace, while Xamarin.Forms acts on them.
            if (attribute.Name.NamespaceName == XNs)
            {
                if (name == "Name")
                {
                    _names[attribute.Value] = obj;
                    if (obj is Element element)
                    {
                        element.StyleId = attribute.Value;
                    }
                }
                return;
            }
            if (name.Contains('.'))
            {
                SetAttached(obj, attribute);
                return;
            }
            Type type = obj.GetType();
            EventInfo evt = type.GetEvent(name);
            if (evt != null)
            {
                MethodInfo handler = _rootType.GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?? throw Error($"handler {attribute.Value} for event {name} not found on {_rootType.Name}", attribute.Parent);
                Delegate d;
                try
                {
                    d = Delegate.CreateDelegate(evt.EventHandlerType, _root, handler);
                }
                catch (ArgumentException e)
                {
                    throw Error($"handler {attribute.Value} does not fit event {name}", attribute.Parent, e);
                }
                evt.AddEventHandler(obj, d);
                return;
            }
            PropertyInfo property = FindProperty(type, name);
            if (property == null || !property.CanWrite)
            {
                throw Error($"property {name} not found on {type.Name}", attribute.Parent);
            }
            // The attribute text goes to Convert as it stands, so markup extensions such as
            // {Binding} or {StaticResource} are not evaluated here, unlike in Xamarin.Forms.
            property.SetValue(obj, Convert(attribute.Value, property.PropertyType, attribute.Parent));
        }

        void SetAttached(object obj, XAttribute attribute)
        {
            string name = attribute.Name.LocalName;
            int dot = name.LastIndexOf('.');
            string ns = attribute.Name.NamespaceName == string.Empty ? attribute.Parent.GetDefaultNamespace().NamespaceName : attribute.Name.NamespaceName;
            Type owner = ResolveType(ns, name.Substring(0, dot), attribute.Parent);
            MethodInfo setter = owner.GetMethod("Set" + name.Substring(dot + 1), BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            if (setter == null || setter.GetParameters().Length != 2)
            {
                throw Error($"attached property {name} not found", attribute.Parent);
            }
            setter.Invoke(null, new[] { obj, Convert(attribute.Value, setter.GetParameters()[1].ParameterType, attribute.Parent) });
        }

        object Convert(string text, Type type, XElement element)
        {
            try
            {
                return ConvertValue(text.Trim(), type);
            }
            catch (Exception e)
            {
                throw Error($"cannot convert \"{text}\" to {type.Name}", element, e);
            }
        }

        /// <summary>
        /// Conversion here covers a fixed list of types and falls back to ChangeType;
        /// [TypeConverter] attributes on types or properties are not consulted as they are in
        /// Xamarin.Forms.
        /// </summary>
        static object ConvertValue(string text, Type type)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            type = Nullable.GetUnderlyingType(type) ?? type;
            double[] Numbers() => text.Split(',').Select(s => double.Parse(s, inv)).ToArray();
            if (type == typeof(string) || type == typeof(object))
            {
                return text;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text, true);
            }
            if (type == typeof(Color))
            {
                return Color.Parse(text);
            }
            if (type == typeof(Thickness))
            {
                double[] n = Numbers();
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(Rectangle))
            {
                double[] n = Numbers();
                return new Rectangle(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(LayoutOptions))
            {
                return typeof(LayoutOptions).GetField(text, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase).GetValue(null);
            }
            if (type == typeof(GridLength))
            {
                if (text.Equals("Auto", StringComparison.OrdinalIgnoreCase))
                {
                    return GridLength.Auto;
                }
                return text.EndsWith("*")
                    ? new GridLength(text == "*" ? 1 : double.Parse(text.TrimEnd('*'), inv), GridUnitType.Star)
                    : new GridLength(double.Parse(text, inv));
            }
            if (type == typeof(ImageSource) || type == typeof(FileImageSource))
            {
                return new FileImageSource { File = text };
            }
            return System.Convert.ChangeType(text, type, inv);
        }

        #endregion


        #region Types and errors

        static PropertyInfo FindProperty(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                PropertyInfo property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null)
                {
                    return property;
                }
            }
            return null;
        }

        Type ResolveType(string ns, string name, XElement element)
        {
            Type type = null;
            if (ns == FormsNs)
            {
                type = typeof(Element).Assembly.GetType("Xamarin.Forms." + name);
            }
            else if (ns.StartsWith("clr-namespace:"))
            {
                string[] parts = ns.Substring("clr-namespace:".Length).Split(';');
                string assemblyPart = parts.FirstOrDefault(p => p.StartsWith("assembly="));
                try
                {
                    Assembly assembly = assemblyPart == null ? _rootType.Assembly : Assembly.Load(assemblyPart.Substring("assembly=".Length));
                    type = assembly.GetType(parts[0] + "." + name);
                }
                catch (IOException)
                {
                }
            }
            return type ?? throw Error($"type {name} not found (xmlns \"{ns}\")", element);
        }

        XamlParseException Error(string message, XElement element, Exception inner = null)
        {
            var info = (System.Xml.IXmlLineInfo)element;
            string where = info != null && info.HasLineInfo() ? $"({info.LineNumber},{info.LinePosition})" : string.Empty;
            return new XamlParseException($"{_xamlName}{where}: <{element?.Name.LocalName}>: {message}", inner);
        }

        #endregion
    }
}
