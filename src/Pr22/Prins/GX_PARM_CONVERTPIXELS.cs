/*
 * Holds target and source pointers, each followed by its own format and line value, then the
 * shared sizes.
 */
using System;

namespace Pr22.Prins;

internal struct GX_PARM_CONVERTPIXELS
{
    public IntPtr Target;

    public int TFormat;

    public int TSline;

    public IntPtr Source;

    public int SFormat;

    public int SSline;

    public int XSize;

    public int Ysize;
}
