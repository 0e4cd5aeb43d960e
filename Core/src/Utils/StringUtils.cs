/*
 * Holds a shared constant for a single space character.
 */
using System;

namespace Core.Utils
{
    public static class StringUtils
    {
        public const String Space = " ";
    }
}
