// Stand-in for MAUI's XAML loader (Microsoft.Maui.Controls.Xaml.Extensions.LoadFromXaml): builds a page's
// controls from its XAML (embedded by Platform.targets under "<x:Class>.xaml") by reflection: elements,
// attributes with XAML type conversion, property elements, content properties, attached properties,
// markup extensions (Binding, StaticResource, x:Static, x:Reference, x:Type, x:Null, RelativeSource),
// x:Array, styles, data templates and event handlers by method name on the root object.
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.Maui.Controls.Xaml
{
    public class XamlParseException : Exception
    {
        public XamlParseException(string message, XObject? where = null)
            : base(where is IXmlLineInfo li && li.HasLineInfo() ? $"{message} (line {li.LineNumber}, position {li.LinePosition})" : message) { }
    }

    public static class Extensions
    {
        /// <summary>Builds the view's content from the XAML embedded for callingType and wires its handlers.</summary>
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            // The resource is looked up by the calling type's full name plus ".xaml". MAUI finds
            // it through the assembly's XamlResourceId attributes.
            var name = callingType.FullName + ".xaml";
            using var stream = callingType.Assembly.GetManifestResourceStream(name)
                ?? throw new XamlParseException($"No XAML resource '{name}' in {callingType.Assembly.GetName().Name}.");
            var doc = XDocument.Load(stream, LoadOptions.SetLineInfo);
            new XamlBuilder(view!, null).LoadRoot(doc.Root!);
            return view;
        }
    }

    internal sealed class XamlBuilder
    {
        private const string MauiNs = "http://schemas.microsoft.com/dotnet/2021/maui";
        private const string XNs = "http://schemas.microsoft.com/winfx/2009/xaml";
        private static readonly string[] MauiNamespaces =
            { "Microsoft.Maui.Controls", "Microsoft.Maui.Controls.Shapes", "Microsoft.Maui.Graphics", "Microsoft.Maui", "Microsoft.Maui.Layouts" };
        /// <summary>
        /// Here the content property is the first of these names that the type has. MAUI's loader
        /// reads the type's ContentProperty attribute instead, so a type whose content property has
        /// another name takes no child elements here.
        /// </summary>
        private static readonly string[] ContentNames = { "Content", "Children", "View", "Setters", "Spans", "GradientStops" };
        /// <summary>
        /// Named font sizes map to fixed numbers here. MAUI resolves them per platform and device
        /// idiom.
        /// </summary>
        private static readonly Dictionary<string, double> NamedFontSizes = new(StringComparer.OrdinalIgnoreCase)
        {
            ["Default"] = 14, ["Micro"] = 10, ["Small"] = 14, ["Medium"] = 17, ["Large"] = 22,
            ["Body"] = 16, ["Caption"] = 12, ["Header"] = 14, ["Title"] = 24, ["Subtitle"] = 16,
        };
        private static readonly object MissingReference = new();

        private readonly object _root;                       // handlers are its methods
        private readonly Dictionary<string, object> _names = new();
        private readonly Dictionary<string, object>? _outerNames; // the page's names, seen from a template
        private readonly List<Action> _deferred = new();     // attributes naming x:Reference, set once all names exist

        /// <summary>The objects above a node in the XAML, innermost first (StaticResource looks through them).</summary>
        private sealed record Chain(object Obj, Chain? Up);

        internal XamlBuilder(object root, Dictionary<string, object>? outerNames) { _root = root; _outerNames = outerNames; }

        internal void LoadRoot(XElement e)
        {
            var type = ResolveType(e.Name, e);
            if (!type.IsInstanceOfType(_root)) throw new XamlParseException($"{_root.GetType()} is not a {type}.", e);
            Fill(_root, e, null);
            Finish(_root);
        }

        private void Finish(object top)
        {
            foreach (var a in _deferred) a();
            if (top is Element el) el.NameScope = _names;
        }

        // ---- elements ----

        private object? Create(XElement e, Chain? up)
        {
            var type = ResolveType(e.Name, e);
            if (type == typeof(DataTemplate)) return CreateTemplate(e, up);
            if (type == typeof(Setter)) return CreateSetter(e, up);
            if (type == typeof(Array)) return CreateArray(e, up);
            if (type == typeof(string) || !e.HasElements && !string.IsNullOrWhiteSpace(e.Value) && TextProperty(type) == null)
                return ConvertText(e.Value.Trim(), type, null, e); // <x:String>, <x:Double>, <Color> ...
            object obj;
            if (type == typeof(Style))
            {
                var target = Attr(e, "TargetType") ?? throw new XamlParseException("Style needs a TargetType.", e);
                obj = new Style(IsMarkup(target) ? (Type)ProvideValue(target, e, up)! : ResolveTypeName(target, e));
            }
            else
            {
                try { obj = Activator.CreateInstance(type)!; }
                catch (Exception ex) { throw new XamlParseException($"Cannot create {type}: {ex.Message}", e); }
            }
            Fill(obj, e, up);
            return obj;
        }

        private void Fill(object obj, XElement e, Chain? up)
        {
            var here = new Chain(obj, up);
            var name = e.Attribute(XName.Get("Name", XNs))?.Value;
            if (name != null)
            {
                _names[name] = obj;
                if (obj is Element el) el.StyleId = name;
            }
            // a local value beats the style's, so the style goes first
            foreach (var a in e.Attributes().OrderBy(a => a.Name.LocalName == "Style" ? 0 : 1))
            {
                if (a.IsNamespaceDeclaration || a.Name.NamespaceName == XNs || obj is Style && a.Name.LocalName == "TargetType") continue;
                SetAttribute(obj, e, a, here);
            }
            var content = new List<XElement>();
            foreach (var child in e.Elements())
                if (child.Name.LocalName.Contains('.')) SetPropertyElement(obj, child, here);
                else content.Add(child);
            if (content.Count > 0) SetContent(obj, e, content, here);
            else if (!e.HasElements && !string.IsNullOrWhiteSpace(e.Value))
                Assign(obj, TextProperty(obj.GetType()) ?? throw new XamlParseException($"{e.Name.LocalName} takes no text.", e), e.Value.Trim(), e);
        }

        private static string? ContentProperty(Type type) => ContentNames.FirstOrDefault(n => FindProperty(type, n) != null);
        private static PropertyInfo? TextProperty(Type type) => FindProperty(type, ContentProperty(type) ?? "Text");

        private void SetContent(object obj, XElement e, List<XElement> children, Chain here)
        {
            if (obj is IDictionary dict) { foreach (var c in children) AddTo(dict, Create(c, here), c); return; }
            var prop = FindProperty(obj.GetType(), ContentProperty(obj.GetType()) ?? "")
                ?? throw new XamlParseException($"{e.Name.LocalName} has no content property for <{children[0].Name.LocalName}>.", children[0]);
            SetValues(obj, prop, children, here, e);
        }

        /// <summary>One value is set; several (or one that isn't of the property's type) are added to the property's collection.</summary>
        private void SetValues(object obj, PropertyInfo prop, List<XElement> children, Chain here, XElement where)
        {
            var first = Create(children[0], here);
            if (children.Count == 1 && prop.CanWrite && (prop.PropertyType.IsInstanceOfType(first) || first is BindingBase || !IsCollection(prop.PropertyType)))
            {
                Assign(obj, prop, first, where);
                return;
            }
            var collection = prop.GetValue(obj) ?? throw new XamlParseException($"{prop.Name} is empty.", where);
            AddTo(collection, first, children[0]);
            foreach (var c in children.Skip(1)) AddTo(collection, Create(c, here), c); // one by one: a style can be based on the one before
        }

        private static bool IsCollection(Type t) => t != typeof(string) && typeof(IEnumerable).IsAssignableFrom(t);

        private static void AddTo(object collection, object? item, XElement node)
        {
            if (collection is IDictionary dict)
            {
                var key = node.Attribute(XName.Get("Key", XNs))?.Value ?? (item as Style)?.TargetType.FullName
                    ?? throw new XamlParseException($"<{node.Name.LocalName}> in a ResourceDictionary needs x:Key.", node);
                dict[key] = item;
                return;
            }
            var add = collection.GetType().GetMethods().FirstOrDefault(m => m.Name == "Add" && m.GetParameters().Length == 1
                          && (item == null ? !m.GetParameters()[0].ParameterType.IsValueType : m.GetParameters()[0].ParameterType.IsInstanceOfType(item)))
                      ?? throw new XamlParseException($"Cannot add <{node.Name.LocalName}> to {collection.GetType().Name}.", node);
            add.Invoke(collection, new[] { item });
        }

        private void SetPropertyElement(object obj, XElement p, Chain here)
        {
            var dot = p.Name.LocalName.IndexOf('.');
            var owner = ResolveType(p.Name.Namespace + p.Name.LocalName[..dot], p);
            var member = p.Name.LocalName[(dot + 1)..];
            var children = p.Elements().ToList();
            if (owner.IsInstanceOfType(obj))
            {
                var prop = FindProperty(obj.GetType(), member) ?? throw Unknown(obj, p.Name.LocalName, p);
                SetValues(obj, prop, children, here, p);
                return;
            }
            if (children.Count != 1) throw new XamlParseException($"{p.Name.LocalName} takes one element.", p);
            SetAttached(obj, AttachedProperty(owner, member, p), Create(children[0], here), p);
        }

        private object CreateTemplate(XElement e, Chain? up)
        {
            var content = e.Elements().SingleOrDefault() ?? throw new XamlParseException("DataTemplate needs one element.", e);
            var outer = _outerNames ?? _names;
            return new DataTemplate
            {
                LoadTemplate = () =>
                {
                    var builder = new XamlBuilder(_root, outer);
                    var view = builder.Create(content, up);
                    builder.Finish(view!);
                    return view;
                }
            };
        }

        /// <summary>&lt;x:Array Type="{x:Type x:String}"&gt; with its items: an array of that type.</summary>
        private Array CreateArray(XElement e, Chain? up)
        {
            var text = Attr(e, "Type") ?? throw new XamlParseException("x:Array needs a Type.", e);
            var type = IsMarkup(text) ? (Type)ProvideValue(text, e, up)! : ResolveTypeName(text, e);
            var items = e.Elements().Select(c => Create(c, up)).ToArray();
            var array = Array.CreateInstance(type, items.Length);
            for (var i = 0; i < items.Length; i++) array.SetValue(ValueConverter.Convert(items[i], type), i);
            return array;
        }

        private Setter CreateSetter(XElement e, Chain? up)
        {
            var target = (up?.Obj as Style)?.TargetType ?? throw new XamlParseException("Setter outside a Style.", e);
            var name = Attr(e, "Property") ?? throw new XamlParseException("Setter needs Property.", e);
            var prop = FindProperty(target, name) ?? throw new XamlParseException($"{target.Name} has no property {name}.", e);
            var setter = new Setter
            {
                Property = target.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null) as BindableProperty,
                PropertyName = name,
            };
            var here = new Chain(setter, up);
            var valueElement = e.Elements().FirstOrDefault(c => c.Name.LocalName == "Setter.Value")?.Elements().Single();
            var text = Attr(e, "Value");
            setter.Value = valueElement != null ? Create(valueElement, here)
                : text == null ? throw new XamlParseException("Setter needs Value.", e)
                : IsMarkup(text) ? ProvideValue(text, e, here)
                : ConvertText(Unescape(text), prop.PropertyType, name, e);
            return setter;
        }

        // ---- attributes ----

        private void SetAttribute(object obj, XElement e, XAttribute a, Chain here)
        {
            var name = a.Name.LocalName;
            if (name.Contains('.'))
            {
                var dot = name.IndexOf('.');
                var ns = a.Name.Namespace == XNamespace.None ? e.GetDefaultNamespace() : a.Name.Namespace;
                var bp = AttachedProperty(ResolveType(ns + name[..dot], a), name[(dot + 1)..], a);
                Later(a.Value, () => SetAttached(obj, bp, Value(a.Value, e, here), a));
                return;
            }
            var ev = obj.GetType().GetEvent(name, BindingFlags.Public | BindingFlags.Instance);
            if (ev != null) { ev.AddEventHandler(obj, Handler(ev, a.Value, a)); return; }
            var prop = FindProperty(obj.GetType(), name) ?? throw Unknown(obj, name, a);
            Later(a.Value, () => Assign(obj, prop, Value(a.Value, e, here), a));
        }

        /// <summary>Values naming an x:Reference are set once the whole tree (and so every name) exists.</summary>
        private void Later(string text, Action set)
        {
            if (IsMarkup(text) && text.Contains("Reference ")) _deferred.Add(set);
            else set();
        }

        private object? Value(string text, XElement e, Chain here) => IsMarkup(text) ? ProvideValue(text, e, here) : Unescape(text);

        private static bool IsMarkup(string s) => s.StartsWith('{') && !s.StartsWith("{}");
        private static string Unescape(string s) => s.StartsWith("{}") ? s[2..] : s;

        private static void Assign(object obj, PropertyInfo prop, object? value, XObject where)
        {
            if (value == MissingReference) throw new XamlParseException("x:Reference names no element.", where);
            if (value is BindingBase binding && !typeof(BindingBase).IsAssignableFrom(prop.PropertyType))
            {
                (obj as BindableObject ?? throw new XamlParseException($"{prop.Name}: a binding needs a bindable target.", where)).SetBinding(prop.Name, binding);
                return;
            }
            if (!prop.CanWrite) throw new XamlParseException($"{obj.GetType().Name}.{prop.Name} is read-only.", where);
            try { prop.SetValue(obj, value is string s ? ConvertText(s, prop.PropertyType, prop.Name, where) : ValueConverter.Convert(value, prop.PropertyType)); }
            catch (Exception ex) when (ex is not XamlParseException) { throw new XamlParseException($"{obj.GetType().Name}.{prop.Name} = '{value}': {ex.Message}", where); }
        }

        private static void SetAttached(object obj, BindableProperty bp, object? value, XObject where)
        {
            var target = obj as BindableObject ?? throw new XamlParseException($"{bp} needs a bindable target.", where);
            if (value is BindingBase binding) target.SetBinding(bp.PropertyName, binding, bp);
            else target.SetValue(bp, value is string s ? ConvertText(s, bp.ReturnType, bp.PropertyName, where) : ValueConverter.Convert(value, bp.ReturnType));
        }

        private static BindableProperty AttachedProperty(Type owner, string name, XObject where) =>
            owner.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static)?.GetValue(null) as BindableProperty
            ?? throw new XamlParseException($"{owner.Name} has no attached property {name}.", where);

        internal static object? ConvertText(string s, Type type, string? property, XObject where)
        {
            try
            {
                if (property == "FontSize" && !double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                    return NamedFontSizes.TryGetValue(s, out var size) ? size : throw new FormatException("not a font size");
                var value = ValueConverter.Convert(s, type);
                if (value == null || type.IsInstanceOfType(value) || Nullable.GetUnderlyingType(type)?.IsInstanceOfType(value) == true) return value;
                var converter = TypeDescriptor.GetConverter(type);
                if (converter.CanConvertFrom(typeof(string))) return converter.ConvertFromInvariantString(s);
                throw new FormatException($"no conversion to {type.Name}");
            }
            catch (Exception ex) when (ex is not XamlParseException)
            {
                throw new XamlParseException($"'{s}' for {property ?? type.Name}: {ex.Message}", where);
            }
        }

        private Delegate Handler(EventInfo ev, string method, XObject where)
        {
            for (var t = _root.GetType(); t != null; t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == method && Delegate.CreateDelegate(ev.EventHandlerType!, _root, m, false) is { } d) return d;
            throw new XamlParseException($"{_root.GetType().Name} has no method {method} for event {ev.Name}.", where);
        }

        internal static PropertyInfo? FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
                if (t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly) is { } p) return p;
            return null;
        }

        private static XamlParseException Unknown(object obj, string name, XObject where) =>
            new($"<{obj.GetType().Name}> has no property or event '{name}'.", where);

        private static string? Attr(XElement e, string name) => e.Attribute(name)?.Value;

        // ---- markup extensions ----

        private object? ProvideValue(string text, XElement e, Chain? here)
        {
            var (name, args) = MarkupParser.Parse(text, e);
            object? Arg(string key, bool positional = true) =>
                args.FirstOrDefault(x => x.Key == key || positional && x.Key == null) is { Value: { } v } a ? (!a.Quoted && IsMarkup(v) ? ProvideValue(v, e, here) : v) : null;
            string Text(string key) => Arg(key) as string ?? throw new XamlParseException($"{name} needs {key}.", e);
            switch (name[(name.IndexOf(':') + 1)..])
            {
                case "Binding":
                    var binding = new Binding { Path = Arg("Path") as string ?? "." };
                    foreach (var (key, _, _) in args.Where(x => x.Key is not (null or "Path")))
                    {
                        var prop = FindProperty(typeof(Binding), key!) ?? throw new XamlParseException($"Binding has no {key}.", e);
                        var value = Arg(key!, false);
                        // Here a Source that names no element leaves the binding with nothing to
                        // read. MAUI's loader reports such an x:Reference as an error.
                        if (key == "Source" && value == MissingReference) value = new object(); // the path isn't there: the binding stays empty
                        prop.SetValue(binding, value is string s ? ConvertText(s, prop.PropertyType, key, e) : value);
                    }
                    return binding;
                case "StaticResource":
                    return FindResource(Text("Key"), here) ?? throw new XamlParseException($"StaticResource '{Text("Key")}' not found.", e);
                case "Static":
                    var member = Text("Member");
                    var dot = member.LastIndexOf('.');
                    var owner = ResolveTypeName(member[..dot], e);
                    var flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
                    // Here a static member whose value is null throws as if it were not found.
                    // MAUI's x:Static returns null for it.
                    return owner.GetField(member[(dot + 1)..], flags)?.GetValue(null)
                        ?? owner.GetProperty(member[(dot + 1)..], flags)?.GetValue(null)
                        ?? throw new XamlParseException($"x:Static {member} not found.", e);
                case "Reference":
                    var refName = Text("Name");
                    return _names.TryGetValue(refName, out var found) || _outerNames?.TryGetValue(refName, out found) == true ? found : MissingReference;
                case "Type":
                    return ResolveTypeName(Text("TypeName"), e);
                case "Null":
                    return null;
                case "RelativeSource":
                    var ancestor = Arg("AncestorType", false) as Type;
                    var mode = Arg("Mode") is string m ? Enum.Parse<RelativeBindingSourceMode>(m)
                        : typeof(Element).IsAssignableFrom(ancestor) ? RelativeBindingSourceMode.FindAncestor : RelativeBindingSourceMode.FindAncestorBindingContext;
                    return new RelativeBindingSource(mode, ancestor);
                // DynamicResource, OnPlatform, OnIdiom, AppThemeBinding, TemplateBinding and any
                // other extension not handled above land here and throw. MAUI's loader supports
                // these.
                default:
                    throw new XamlParseException($"Markup extension {name} is not supported.", e);
            }
        }

        private static object? FindResource(string key, Chain? here)
        {
            for (var c = here; c != null; c = c.Up)
            {
                var resources = c.Obj as ResourceDictionary ?? (c.Obj as VisualElement)?.Resources ?? (c.Obj as Application)?.Resources;
                if (resources != null && resources.TryFind(key, out var v)) return v;
            }
            return Application.Current?.Resources.TryFind(key, out var app) == true ? app : null;
        }

        // ---- types ----

        private static readonly Dictionary<string, Type> TypeCache = new();

        private static Type ResolveTypeName(string qualified, XElement e)
        {
            var colon = qualified.IndexOf(':');
            var ns = colon < 0 ? e.GetDefaultNamespace() : e.GetNamespaceOfPrefix(qualified[..colon]) ?? throw new XamlParseException($"Unknown prefix in {qualified}.", e);
            return ResolveType(ns + qualified[(colon + 1)..], e);
        }

        internal static Type ResolveType(XName name, XObject where)
        {
            var key = name.ToString();
            lock (TypeCache)
            {
                if (TypeCache.TryGetValue(key, out var cached)) return cached;
                var ns = name.NamespaceName;
                // Only the part of a clr-namespace before the first ';' is used. An assembly= part
                // is ignored, so the type must already be in a loaded assembly. MAUI's loader
                // loads the named assembly.
                IEnumerable<string> candidates =
                    ns == MauiNs ? MauiNamespaces.Select(n => n + "." + name.LocalName)
                    : ns == XNs ? new[] { "System." + name.LocalName }
                    : ns.StartsWith("clr-namespace:") || ns.StartsWith("using:") ? new[] { ns[(ns.IndexOf(':') + 1)..].Split(';')[0] + "." + name.LocalName }
                    : throw new XamlParseException($"Unknown XML namespace '{ns}'.", where);
                var assemblies = new[] { typeof(XamlBuilder).Assembly, typeof(Graphics.Color).Assembly, typeof(string).Assembly }
                    .Concat(AppDomain.CurrentDomain.GetAssemblies()).Distinct();
                var type = assemblies.SelectMany(a => candidates.Select(a.GetType)).FirstOrDefault(t => t != null)
                    ?? throw new XamlParseException($"Type {name.LocalName} not found in '{ns}'.", where);
                return TypeCache[key] = type;
            }
        }
    }

    /// <summary>Splits "{Name a, Key=b, Other='c, d'}" into its name and (key, value) arguments; nested braces and quotes stay whole.</summary>
    internal static class MarkupParser
    {
        internal static (string Name, List<(string? Key, string Value, bool Quoted)> Args) Parse(string text, XObject where)
        {
            var body = text.Trim();
            if (!body.EndsWith('}')) throw new XamlParseException($"Unclosed markup extension {text}.", where);
            body = body[1..^1].Trim();
            var space = body.IndexOfAny(new[] { ' ', '\t', '\n', '\r' });
            var name = space < 0 ? body : body[..space];
            var args = new List<(string?, string, bool)>();
            if (space < 0) return (name, args);
            foreach (var part in Split(body[space..], ','))
            {
                var eq = Split(part, '=');
                var value = (eq.Count > 1 ? part[(part.IndexOf('=') + 1)..] : part).Trim();
                var quoted = value.Length >= 2 && (value[0] is '\'' or '"') && value[^1] == value[0];
                args.Add((eq.Count > 1 ? eq[0].Trim() : null, quoted ? value[1..^1] : value, quoted));
            }
            return (name, args);
        }

        private static List<string> Split(string s, char separator)
        {
            var parts = new List<string>();
            int depth = 0, start = 0;
            char quote = '\0';
            for (var i = 0; i < s.Length; i++)
            {
                var c = s[i];
                if (quote != '\0') { if (c == quote) quote = '\0'; }
                else if (c is '\'' or '"') quote = c;
                else if (c == '{') depth++;
                else if (c == '}') depth--;
                else if (c == separator && depth == 0) { parts.Add(s[start..i]); start = i + 1; }
            }
            parts.Add(s[start..]);
            return parts;
        }

    }
}
