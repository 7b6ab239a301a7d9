/*
 * Parameter block for gx_call: root variant, path string and the found item.
 */
namespace Pr22.Prins;

internal struct GX_PARM_GETVARIANTBYPATH
{
    public gxVARIANT root;

    public LowString path;

    public gxVARIANT item;
}
