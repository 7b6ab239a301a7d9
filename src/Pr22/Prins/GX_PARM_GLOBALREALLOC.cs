/*
 * Pairs a buffer pointer with an int size, which stays 32-bit while the pointer follows the
 * process width.
 */
using System;

namespace Pr22.Prins;

internal struct GX_PARM_GLOBALREALLOC
{
    public IntPtr Buffer;

    public int Size;
}
