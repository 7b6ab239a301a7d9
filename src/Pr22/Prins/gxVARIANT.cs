/*
 * Wraps one IntPtr, so it is exactly pointer-sized and its default value is zero.
 */
using System;

namespace Pr22.Prins;

internal struct gxVARIANT
{
    public IntPtr _variant;
}
