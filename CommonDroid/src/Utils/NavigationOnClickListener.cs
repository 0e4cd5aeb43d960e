/*
 * Adapts a C# Action to Android's view click listener. A null action makes clicks do nothing.
 */
using System;
using Android.Views;

namespace CommonDroid.Utils
{
    public class NavigationOnClickListener : Java.Lang.Object, View.IOnClickListener
    {
        private readonly Action _onClick;

        public NavigationOnClickListener(Action onclick)
        {
            _onClick = onclick;
        }

        public void OnClick(View v)
        {
            _onClick?.Invoke();
        }
    }
}
