/*
 * Flag set of access rights, where All sets every bit and so includes each named flag.
 */
using System;

namespace Domain
{
    [Flags]
    public enum Permission
    {
        All = int.MaxValue
        , Nothing  = 0
        , Access    = 0x00000002
        , Read      = 0x00000004
        , Insert    = 0x00000008
        , Update    = 0x00000010
        , Delete    = 0x00000020
    }
}
