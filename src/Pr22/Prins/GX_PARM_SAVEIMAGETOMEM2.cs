/*
 * Image and buffer pointers with a pointer-sized length, unlike the int lengths elsewhere, then a
 * LowString format name and two gxVARIANT values.
 */
using System;

namespace Pr22.Prins;

internal struct GX_PARM_SAVEIMAGETOMEM2
{
    public IntPtr pimage;

    public IntPtr buffer;

    public IntPtr buflen;

    public LowString fileformat;

    public gxVARIANT properties;

    public gxVARIANT comments;
}
