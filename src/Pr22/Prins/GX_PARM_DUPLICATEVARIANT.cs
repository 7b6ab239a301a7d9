/*
 * Parameter block for gx_call holding a source variant and its duplicate.
 */
namespace Pr22.Prins;

internal struct GX_PARM_DUPLICATEVARIANT
{
    public gxVARIANT source;

    public gxVARIANT target;
}
