/*
 * Parameter block for gx_call: a variant and the id to set on it.
 */
namespace Pr22.Prins;

internal struct GX_PARM_UPDATEVARIANTID
{
    public gxVARIANT variant;

    public int id;
}
