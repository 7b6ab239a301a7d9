/*
 * Parameter block for gx_call: card name and the returned card info variant.
 */
namespace Pr22.Prins;

internal struct PR_PARM_PRAPI_GETRFIDCARDINFO
{
    public LowString Card;

    public gxVARIANT CardInfo;
}
