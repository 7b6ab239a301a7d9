/*
 * Sequential parameter block for gx_call that converts a variant into a target buffer of tgtlen.
 */
using System;

namespace Pr22.Prins;

internal struct GX_PARM_CONVERTVARIANT
{
    public gxVARIANT variant;

    public int id;

    public int type;

    public int size;

    public int nitems;

    public IntPtr target;

    public int tgtlen;
}
