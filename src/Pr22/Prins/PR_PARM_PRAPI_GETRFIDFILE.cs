/*
 * Parameter block for gx_call: card name, file id, data pointer and data size.
 */
using System;

namespace Pr22.Prins;

internal struct PR_PARM_PRAPI_GETRFIDFILE
{
    public LowString Card;

    public int FileId;

    public IntPtr Data;

    public int SData;
}
