/*
 * Holds only a native pointer, so string fields marshal as pointer-sized values.
 */
using System;

namespace Pr22.Prins;

internal struct LowString
{
    public IntPtr indata;
}
