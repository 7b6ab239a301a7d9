/*
 * Parameter block for gx_call holding just the card name as a native string.
 */
namespace Pr22.Prins;

internal struct PR_PARM_PRAPI_RFIDCARD
{
    public LowString Card;
}
