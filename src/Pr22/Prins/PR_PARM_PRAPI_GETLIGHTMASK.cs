/*
 * Three int fields: light id, window id and light mask, in that order.
 */
namespace Pr22.Prins;

internal struct PR_PARM_PRAPI_GETLIGHTMASK
{
    public int LightId;

    public int WindowId;

    public int LightMask;
}
