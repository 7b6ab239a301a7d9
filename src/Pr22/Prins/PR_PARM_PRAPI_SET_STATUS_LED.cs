/*
 * Two int fields, an LED mask followed by a color.
 */
namespace Pr22.Prins;

internal struct PR_PARM_PRAPI_SET_STATUS_LED
{
    public int LedMask;

    public int Color;
}
