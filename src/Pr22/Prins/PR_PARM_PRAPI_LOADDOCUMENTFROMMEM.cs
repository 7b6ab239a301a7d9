/*
 * Document variant followed by a buffer pointer and its int length.
 */
using System;

namespace Pr22.Prins;

internal struct PR_PARM_PRAPI_LOADDOCUMENTFROMMEM
{
    public gxVARIANT Doc;

    public IntPtr Buffer;

    public int BufLen;
}
