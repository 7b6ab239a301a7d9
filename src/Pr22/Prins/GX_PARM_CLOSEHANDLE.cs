/*
 * Struct holding a single gxHANDLE, so its layout matches that handle's one int.
 */
namespace Pr22.Prins;

internal struct GX_PARM_CLOSEHANDLE
{
    public gxHANDLE handle;
}
