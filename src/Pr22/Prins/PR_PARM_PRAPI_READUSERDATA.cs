/*
 * First block and block count as ints, then a data pointer.
 */
using System;

namespace Pr22.Prins;

internal struct PR_PARM_PRAPI_READUSERDATA
{
    public int FirstBlock;

    public int NBlocks;

    public IntPtr Data;
}
