/*
 * Database kinds as bit flags, so Oracle and MsSql can be combined as 3.
 */
using System;

namespace ZALLENIX.MelnoFen.Config
{
    [Flags]
    public enum EDbType
    {
        None = 0,

        Oracle = 1,
        MsSql = 2,
    }
}
