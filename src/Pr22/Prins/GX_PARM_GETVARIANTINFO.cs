/*
 * Parameter block for gx_call: a variant and its id, name buffer, type, sizes and child count.
 */
namespace Pr22.Prins;

internal struct GX_PARM_GETVARIANTINFO
{
    public gxVARIANT variant;

    public int id;

    public LowString namebuff;

    public int namebuffsize;

    public int type;

    public int size;

    public int nitems;

    public int nchildren;
}
