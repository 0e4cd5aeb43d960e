// Stand-in for the Android platform (Xamarin.Android, Support and Design libraries): Android.Runtime.
// Only the types and members the app calls; no Android runtime runs behind it.
#pragma warning disable CS1591
using System;
using System.Collections.Generic;

namespace Android.Runtime
{
    // real interface also has IntPtr Handle { get; } — never used by the project
    public interface IJavaObject : IDisposable { }

    public enum JniHandleOwnership { }

    /// <summary>Names the app's generated Resource class, as Xamarin's build does.</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : System.Attribute
    {
        public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    public static class ResourceIdManager
    {
        /// <summary>
        /// Called from the static constructor of each class of a library's Resource designer: copies the
        /// app's values of the same class and field names into the calling class.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void UpdateIdValues()
        {
            var target = new System.Diagnostics.StackFrame(1).GetMethod()?.DeclaringType;
            if (target != null)
                Android.Content.Res.Res.CopyInto(target);
        }
    }

    public static class Extensions
    {
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject => instance as TResult;
    }
}

namespace Android
{
    public sealed partial class Manifest
    {
        public sealed partial class Permission
        {
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    public sealed partial class Resource
    {
        public sealed partial class Attribute { public const int ActionBarSize = 16843499; }
        public sealed partial class Drawable { public const int StatSysDownload = 17301633; }
        public sealed partial class Id { public const int Home = 16908332; }
        public sealed partial class Integer { public const int ConfigShortAnimTime = 17694720; }
        public sealed partial class Layout { public const int SimpleListItem1 = 17367043; }
    }
}

namespace Android.Annotation
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class TargetApiAttribute : System.Attribute
    {
        public int Value { get; set; }
    }
}
