/*
 * Image pointer and buffer pointer, then an int buffer length and an int format.
 */
using System;

namespace Pr22.Prins;

internal struct GX_PARM_LOADRAWPIXELS
{
    public IntPtr pimage;

    public IntPtr buffer;

    public int buflen;

    public int format;
}
