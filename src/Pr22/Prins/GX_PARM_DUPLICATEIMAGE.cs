/*
 * Pairs a target pointer with a source pointer, the target first in memory.
 */
using System;

namespace Pr22.Prins;

internal struct GX_PARM_DUPLICATEIMAGE
{
    public IntPtr target;

    public IntPtr source;
}
