/*
 * Parameter block for gx_call: input buffer and length, format buffer and length.
 */
using System;

namespace Pr22.Prins;

internal struct PR_PARM_PRAPI_GETDATAFORMAT
{
    public IntPtr Buffer;

    public int Buflen;

    public LowString Format;

    public int FormatLen;
}
