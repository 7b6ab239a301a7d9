/*
 * Pairs a LowString card value with a document variant.
 */
namespace Pr22.Prins;

internal struct PR_PARM_PRAPI_GETAUTHRESULT
{
    public LowString card;

    public gxVARIANT doc;
}
