/*
 * Parameter block for gx_call: module and group names, plus the returned handle.
 */
namespace Pr22.Prins;

internal struct GX_PARM_OPENMODULE
{
    public LowString modulename;

    public LowString groupname;

    public gxHANDLE handle;
}
