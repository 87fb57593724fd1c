/*
 * Flag values for app variants, each a power of two so they combine bitwise: zallaLia | FenlaRex
 * is 10.
 */
using System;

namespace zallaLia.Mobile.Core.Services
{
    [Flags]
    public enum AppType
    {
        Default = 1,
        zallaLia = 2,
        PritaTor = 4,
        FenlaRex = 8,
        belleFen = 16
    }
}
