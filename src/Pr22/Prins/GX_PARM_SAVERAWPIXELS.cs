/*
 * Image and buffer pointers with a pointer-sized length field and an int file format.
 */
using System;

namespace Pr22.Prins;

internal struct GX_PARM_SAVERAWPIXELS
{
    public IntPtr pimage;

    public IntPtr buffer;

    public IntPtr buflen;

    public int fileformat;
}
