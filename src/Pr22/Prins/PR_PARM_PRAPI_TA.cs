/*
 * Parameter block for gx_call: card name, data pointer and data size.
 */
using System;

namespace Pr22.Prins;

internal struct PR_PARM_PRAPI_TA
{
    public LowString Card;

    public IntPtr Data;

    public int Sdata;
}
