/*
 * Holds a single int window identifier.
 */
namespace Pr22.Prins;

internal struct PR_PARM_PRAPI_ISCALIBRATED
{
    public int WindowId;
}
