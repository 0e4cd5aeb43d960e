// Stand-in for the Android platform (Xamarin.Android, Support and Design libraries): Android.Util.
// Only the types and members the app calls; no Android runtime runs behind it.
#pragma warning disable CS1591
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Android.Util
{
    public interface IAttributeSet : Android.Runtime.IJavaObject { }

    /// <summary>The attributes of one layout element, by local name (android: ones and the app's own).</summary>
    internal sealed class AttributeSet : Java.Lang.Object, IAttributeSet
    {
        internal const string AndroidNamespace = "http://schemas.android.com/apk/res/android";
        private readonly List<XAttribute> _attributes;

        internal AttributeSet(XElement element) { _attributes = element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToList(); }

        /// <summary>An app attribute (any namespace but android's) first, then the android one.</summary>
        internal string Get(string name) => name == null ? null
            : (_attributes.FirstOrDefault(a => a.Name.LocalName == name && a.Name.NamespaceName != AndroidNamespace)
               ?? _attributes.FirstOrDefault(a => a.Name.LocalName == name))?.Value;

        internal string Android(string name) => _attributes.FirstOrDefault(a => a.Name.LocalName == name && (a.Name.NamespaceName == AndroidNamespace || a.Name.NamespaceName == ""))?.Value;
    }

    public enum ComplexUnitType { Dip = 1 }

    public class DisplayMetrics : Java.Lang.Object
    {
        internal float Density => 1f;
    }

    public class TypedValue : Java.Lang.Object
    {
        public TypedValue() { }
        public int Data { get; set; }
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) => value * metrics.Density;
        public static int ComplexToDimensionPixelSize(int data, DisplayMetrics metrics) => data;
    }
}
