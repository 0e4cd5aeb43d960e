// Stand-in for the Android platform (Xamarin.Android, Support and Design libraries): Android.Content.Res, with the
// resource table read from the app's Resources folder and its generated Resource class.
// Only the types and members the app calls; no Android runtime runs behind it.
#pragma warning disable CS1591
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();

        /// <summary>
        /// An unknown id throws a plain Exception whose message names Resources$NotFoundException,
        /// not the Resources.NotFoundException type that Android throws, so handlers for that type
        /// do not catch it.
        /// </summary>
        public virtual Android.Graphics.Drawables.Drawable GetDrawable(int id) => new Android.Graphics.Drawables.ResourceDrawable(Res.Name("Drawable", id));
        /// <summary>
        /// Any platform id below the app id range gives 200, unlike Android, which returns that
        /// resource's own value.
        /// </summary>
        public virtual int GetInteger(int id) => id < Res.AppIdBase ? 200 : int.Parse(Res.Value("integer", Res.Name("Integer", id)));
        public virtual Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
        public virtual Configuration Configuration { get; } = new Configuration();
        internal string GetString(int id) => Res.Text(Res.Value("string", Res.Name("String", id)));

        public sealed class Theme : Java.Lang.Object
        {
            internal static readonly Theme Instance = new Theme();

            public bool ResolveAttribute(int resid, Android.Util.TypedValue outValue, bool resolveRefs)
            {
                // Every attribute resolves to a fixed 56 and the call always succeeds, unlike
                // Android, which looks the attribute up in the theme and returns false when it is
                // missing.
                outValue.Data = 56;
                return true;
            }
        }
    }

    /// <summary>The device's configuration: a phone.</summary>
    public class Configuration : Java.Lang.Object
    {
        /// <summary>
        /// A fixed 360, where Android reports the device's own smallest width.
        /// </summary>
        public int SmallestScreenWidthDp => 360;
    }

    public class ColorStateList : Java.Lang.Object
    {
        internal ColorStateList(int color) { DefaultColor = color; }
        public int DefaultColor { get; }
    }

    /// <summary>The values a view's layout attributes give for the attributes of a styleable.</summary>
    public sealed class TypedArray : Java.Lang.Object
    {
        private readonly string[] _values;

        internal TypedArray(string[] values) { _values = values; }

        private string Raw(int index) => index >= 0 && index < _values.Length ? _values[index] : null;
        public string GetString(int index) => Raw(index) == null ? null : Res.Text(Raw(index));
        public bool GetBoolean(int index, bool defValue) => Raw(index) == null ? defValue : Res.Resolve(Raw(index)) == "true";
        public bool HasValue(int index) => Raw(index) != null;
        public Android.Graphics.Drawables.Drawable GetDrawable(int index) => Raw(index) == null ? null : new Android.Graphics.Drawables.ResourceDrawable(Raw(index));
        public int GetResourceId(int index, int defValue) => Raw(index) != null && Raw(index).StartsWith("@") ? Res.IdOf(Raw(index)) : defValue;
        /// <summary>
        /// Does nothing here, so the array still works afterwards; on Android it goes back to a
        /// pool and must not be used again.
        /// </summary>
        public void Recycle() { }
    }

    /// <summary>
    /// The app's resources: names and ids from its Resource class (named by its ResourceDesigner attribute),
    /// values and files from the Resources folder copied beside it.
    /// </summary>
    internal static class Res
    {
        internal const int AppIdBase = 0x7f000000;
        private static readonly Dictionary<string, Dictionary<string, int>> Ids = new Dictionary<string, Dictionary<string, int>>();
        private static readonly Dictionary<string, Dictionary<int, string>> Names = new Dictionary<string, Dictionary<int, string>>();
        private static readonly Dictionary<string, Dictionary<string, string>> Values = new Dictionary<string, Dictionary<string, string>>();
        private static readonly Dictionary<string, XElement> Files = new Dictionary<string, XElement>();
        private static Type _designer;
        private static int _nextId = 0x7f3f0000;

        private static readonly Dictionary<string, string> Kinds = new Dictionary<string, string>
        {
            ["anim"] = "Animation", ["attr"] = "Attribute", ["color"] = "Color", ["dimen"] = "Dimension",
            ["drawable"] = "Drawable", ["id"] = "Id", ["integer"] = "Integer", ["layout"] = "Layout", ["menu"] = "Menu",
            ["string"] = "String", ["style"] = "Style", ["xml"] = "Xml", ["bool"] = "Boolean", ["mipmap"] = "Mipmap",
        };

        internal static string Folder { get; private set; }

        internal static void Load(Assembly app)
        {
            var attribute = app.GetCustomAttribute<Android.Runtime.ResourceDesignerAttribute>();
            _designer = attribute == null ? null : app.GetType(attribute.FullName);
            if (_designer != null)
                foreach (var nested in _designer.GetNestedTypes())
                    foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                        Register(nested.Name, field.Name, (int)field.GetValue(null));
            Register("Id", "home", Android.Resource.Id.Home);
            Folder = new[] { Path.Combine(Path.GetDirectoryName(app.Location) ?? "", "Resources"), Path.Combine(AppContext.BaseDirectory, "Resources") }
                .FirstOrDefault(Directory.Exists);
            if (Folder == null)
                return;
            foreach (var file in Directory.GetFiles(Path.Combine(Folder, "values"), "*.xml"))
                foreach (var element in XDocument.Load(file).Root.Elements())
                {
                    var kind = element.Name.LocalName == "item" ? (string)element.Attribute("type") : element.Name.LocalName;
                    var name = (string)element.Attribute("name");
                    if (kind == null || name == null)
                        continue;
                    if (!Values.TryGetValue(kind, out var table))
                        Values[kind] = table = new Dictionary<string, string>();
                    table[name] = element.Value;
                }
        }

        private static void Register(string kind, string name, int id)
        {
            if (!Ids.TryGetValue(kind, out var ids))
            {
                Ids[kind] = ids = new Dictionary<string, int>();
                Names[kind] = new Dictionary<int, string>();
            }
            ids[name] = id;
            Names[kind][id] = name;
        }

        /// <summary>Copies the app's values into a library's Resource class of the same name.</summary>
        internal static void CopyInto(Type target)
        {
            var source = _designer?.GetNestedType(target.Name);
            if (source == null)
                return;
            foreach (var field in target.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => !f.IsLiteral && !f.IsInitOnly))
            {
                var value = source.GetField(field.Name)?.GetValue(null);
                if (value != null && value.GetType() == field.FieldType)
                    field.SetValue(null, value);
            }
        }

        /// <summary>The name of a resource id of a kind (Resource's nested class name).</summary>
        internal static string Name(string kind, int id) =>
            Names.TryGetValue(kind, out var names) && names.TryGetValue(id, out var name) ? name : throw new Exception($"Resources$NotFoundException: {kind} 0x{id:x8}");

        internal static string NameOrNull(string kind, int id) => Names.TryGetValue(kind, out var names) && names.TryGetValue(id, out var name) ? name : null;

        internal static int Id(string kind, string name, bool create = false)
        {
            if (Ids.TryGetValue(kind, out var ids) && ids.TryGetValue(name, out var id))
                return id;
            if (!create)
                throw new Exception($"Resources$NotFoundException: {kind} {name}");
            Register(kind, name, id = _nextId++);
            return id;
        }

        /// <summary>The id of a reference such as @string/x, @+id/y or @layout/z.</summary>
        internal static int IdOf(string reference)
        {
            var (type, name) = Split(reference);
            return Id(Kinds.TryGetValue(type, out var kind) ? kind : type, name, type == "id");
        }

        private static (string Type, string Name) Split(string reference)
        {
            var body = reference.TrimStart('@', '?').Replace("+", "");
            if (body.StartsWith("android:"))
                body = body.Substring(8);
            var slash = body.IndexOf('/');
            return slash < 0 ? ("", body) : (body.Substring(0, slash), body.Substring(slash + 1));
        }

        internal static string Value(string type, string name)
        {
            if (!Values.TryGetValue(type, out var table) || !table.TryGetValue(name, out var value))
                throw new Exception($"Resources$NotFoundException: {type}/{name}");
            return Resolve(value);
        }

        /// <summary>Follows @type/name references to a value; other text is returned as it is.</summary>
        internal static string Resolve(string value)
        {
            if (value == null || !value.StartsWith("@") || value.StartsWith("@+"))
                return value;
            var (type, name) = Split(value);
            return Values.TryGetValue(type, out var table) && table.TryGetValue(name, out var v) ? Resolve(v) : value;
        }

        /// <summary>A text attribute or string resource as the app reads it.</summary>
        internal static string Text(string value)
        {
            value = Resolve(value)?.Trim();
            if (value == null)
                return null;
            if (value.Length > 1 && value[0] == '"' && value[value.Length - 1] == '"')
                value = value.Substring(1, value.Length - 2);
            return value.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\@", "@");
        }

        internal static int Color(int id)
        {
            var value = Value("color", Name("Color", id)).TrimStart('#');
            if (value.Length == 6)
                value = "ff" + value;
            return unchecked((int)Convert.ToUInt32(value, 16));
        }

        /// <summary>The root element of a resource file, e.g. ("layout", "Main"), matched without regard to case.</summary>
        internal static XElement File(string folder, string name)
        {
            var key = folder + "/" + name;
            if (Files.TryGetValue(key, out var root))
                return root;
            var directory = Path.Combine(Folder ?? throw new Exception("The app's Resources folder was not found beside it"), folder);
            var path = Directory.GetFiles(directory).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name)
                ?? Directory.GetFiles(directory).FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase))
                ?? throw new Exception($"Resources$NotFoundException: {key}");
            return Files[key] = XDocument.Load(path).Root;
        }
    }
}
