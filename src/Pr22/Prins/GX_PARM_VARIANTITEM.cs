/*
 * Parameter block for gx_call: parent variant, flags, id, index, name and the resulting item.
 */
namespace Pr22.Prins;

internal struct GX_PARM_VARIANTITEM
{
    public gxVARIANT parent;

    public int flags;

    public int id;

    public int ix;

    public LowString name;

    public gxVARIANT item;
}
