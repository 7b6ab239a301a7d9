/*
 * Wraps a single gxVARIANT named Info, so the struct is one pointer wide.
 */
namespace Pr22.Prins;

internal struct PR_PARM_PRAPI_GETENGINEINFO
{
    public gxVARIANT Info;
}
