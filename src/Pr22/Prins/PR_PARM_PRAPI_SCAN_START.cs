/*
 * Holds one int request identifier.
 */
namespace Pr22.Prins;

internal struct PR_PARM_PRAPI_SCAN_START
{
    public int ReqId;
}
