/*
 * Five int settings followed by a Data pointer, with DataLength as the int just before it.
 */
using System;

namespace Pr22.Prins;

internal struct PR_PARM_PRAPI_BLINK_STATUS
{
    public int Coding;

    public int Iteration;

    public int Mask;

    public int Type;

    public int DataLength;

    public IntPtr Data;
}
