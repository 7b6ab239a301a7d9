/*
 * Groups two raw pointers, Dest then Src, followed by four int image parameters.
 */
using System;

namespace Pr22.Prins;

internal struct GX_PARM_CONVERTIMAGE
{
    public IntPtr Dest;

    public IntPtr Src;

    public int Format;

    public int XSize;

    public int YSize;

    public int SLine;
}
