/*
 * Buffer pointer with an int length, followed by a document variant.
 */
using System;

namespace Pr22.Prins;

internal struct PR_PARM_PRAPI_ANALYZED
{
    public IntPtr Buffer;

    public int BufLen;

    public gxVARIANT Doc;
}
