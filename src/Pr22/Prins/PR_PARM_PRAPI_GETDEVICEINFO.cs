/*
 * Wraps a single gxVARIANT, so the struct is one pointer wide.
 */
namespace Pr22.Prins;

internal struct PR_PARM_PRAPI_GETDEVICEINFO
{
    public gxVARIANT DevInfo;
}
