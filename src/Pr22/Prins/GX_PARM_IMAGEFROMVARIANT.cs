/*
 * Pairs an image pointer with a gxVARIANT, itself a single pointer wrapper.
 */
using System;

namespace Pr22.Prins;

internal struct GX_PARM_IMAGEFROMVARIANT
{
    public IntPtr pimage;

    public gxVARIANT variant;
}
