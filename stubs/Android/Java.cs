// Stand-in for the Android platform (Xamarin.Android, Support and Design libraries): Java.Lang and the Java/Javax/Org namespaces.
// Only the types and members the app calls; no Android runtime runs behind it.
#pragma warning disable CS0067, CS0649, CS0169, CS0414, CS1591
using System;
using System.Collections.Generic;

namespace Java.Lang
{
    public class Object : global::Android.Runtime.IJavaObject, IDisposable
    {
        public Object() { }
        /*internal*/ public Object(IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer) { }
        public void Dispose() { }
        // Java.Lang.Object boxing conversions (View.Tag = position; (int)view.Tag; (bool)newValue)
        public static implicit operator Object(int value) => null;
        public static explicit operator int(Object value) => 0;
        public static explicit operator bool(Object value) => false;
    }

    public interface ICharSequence : global::Android.Runtime.IJavaObject, IEnumerable<char> { }

    public sealed class Character : Object
    {
        public sealed class UnicodeBlock : Object { }
    }
}

namespace Java.Net { internal sealed class __NamespaceOnly { } }

namespace Java.Security { internal sealed class __NamespaceOnly { } }

namespace Javax.Net.Ssl { internal sealed class __NamespaceOnly { } }

namespace Org.Apache.Http.Conn.Scheme { internal sealed class __NamespaceOnly { } }

namespace Org.Apache.Http.Impl.Client { internal sealed class __NamespaceOnly { } }
