/*
 * Document variant, int file type, buffer pointer and a pointer-sized length.
 */
using System;

namespace Pr22.Prins;

internal struct PR_PARM_PRAPI_SAVEDOCUMENTTOMEM
{
    public gxVARIANT Doc;

    public int FileType;

    public IntPtr Buffer;

    public IntPtr Buflen;
}
