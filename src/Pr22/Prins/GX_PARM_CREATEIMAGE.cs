/*
 * Holds one image pointer followed by four int parameters for format and size.
 */
using System;

namespace Pr22.Prins;

internal struct GX_PARM_CREATEIMAGE
{
    public IntPtr pimage;

    public int format;

    public int xsize;

    public int ysize;

    public int sline;
}
