/*
 * Image pointer, int variant id, then a gxVARIANT slot, laid out in that order.
 */
using System;

namespace Pr22.Prins;

internal struct GX_PARM_IMAGETOVARIANT
{
    public IntPtr pimage;

    public int varid;

    public gxVARIANT variant;
}
