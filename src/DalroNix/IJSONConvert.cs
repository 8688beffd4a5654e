/*
 * Enums for the width of a float and for the kind of a JSON value.
 */
using System;

namespace DalroNix
{
    public enum FloatSize
    {
        Double,
        Single
    }

    public enum JObjectKind
    {
        Object,
        Array,
        String,
        Number,
        Boolean,
        Null
    }
}
