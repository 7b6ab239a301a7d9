/*
 * Parameter block for gx_call: a variant with its new id, name, type, sizes and data pointer.
 */
using System;

namespace Pr22.Prins;

internal struct GX_PARM_UPDATEVARIANT
{
    public gxVARIANT variant;

    public int id;

    public LowString name;

    public int type;

    public int size;

    public int nitems;

    public IntPtr data;
}
