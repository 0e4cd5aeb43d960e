// Stand-in for the Android platform (Xamarin.Android, Support and Design libraries): Java.Lang and the Java/Javax/Org namespaces.
// Only the types and members the app calls; no Android runtime runs behind it.
#pragma warning disable CS1591
using System;
using System.Collections;
using System.Collections.Generic;

namespace Java.Lang
{
    public class Object : global::Android.Runtime.IJavaObject, IDisposable
    {
        private object _boxed;

        public Object() { }
        /*internal*/ public Object(IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer) { }
        /// <summary>
        /// Does nothing in this stub; in Xamarin.Android, Dispose releases the object's reference
        /// to its Java peer.
        /// </summary>
        public void Dispose() { }

        // Java.Lang.Object boxing conversions (View.Tag = position; (int)view.Tag; (bool)newValue)
        public static implicit operator Object(int value) => new Object { _boxed = value };
        public static explicit operator int(Object value) => (int)value._boxed;
        public static explicit operator bool(Object value) => (bool)value._boxed;
        internal static Object Box(object value) => new Object { _boxed = value };

        /// <summary>
        /// Gives the boxed value's text, else the .NET type name; Xamarin.Android calls the Java
        /// object's toString() instead.
        /// </summary>
        public override string ToString() => _boxed?.ToString() ?? base.ToString();
    }

    public interface ICharSequence : global::Android.Runtime.IJavaObject, IEnumerable<char> { }

    internal sealed class CharSequence : Object, ICharSequence
    {
        private readonly string _text;
        public CharSequence(string text) { _text = text ?? ""; }
        public IEnumerator<char> GetEnumerator() => _text.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public override string ToString() => _text;
    }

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
