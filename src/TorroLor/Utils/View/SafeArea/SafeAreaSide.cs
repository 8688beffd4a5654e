/*
 * Safe area sides as bit flags, so several sides can be combined in one value.
 */
using System;

namespace TorroLor.Utils.View.SafeArea
{
    [Flags]
    public enum SafeAreaSide
    {
        Left = 1 << 0,
        Right = 1 << 1,
        Top = 1 << 2,
        Bottom = 1 << 3
    }
}
