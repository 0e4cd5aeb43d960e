// Stand-in for the Android platform (Xamarin.Android, Support and Design libraries): Android.Text.
// Only the types and members the app calls; no Android runtime runs behind it.
#pragma warning disable CS0067, CS0649, CS0169, CS0414, CS1591
using System;
using System.Collections.Generic;

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 1,
        ClassPhone = 3,
        TextFlagCapSentences = 16384,
        TextVariationUri = 16,
        TextVariationEmailAddress = 32,
        TextVariationShortMessage = 64,
    }
}
