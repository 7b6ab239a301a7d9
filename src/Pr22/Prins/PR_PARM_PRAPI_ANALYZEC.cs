/*
 * Buffer pointer with an int length, a document variant and a LowString comment.
 */
using System;

namespace Pr22.Prins;

internal struct PR_PARM_PRAPI_ANALYZEC
{
    public IntPtr Buffer;

    public int BufLen;

    public gxVARIANT Doc;

    public LowString Comment;
}
