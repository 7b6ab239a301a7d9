/*
 * Pairs a LowString card value with an int fid.
 */
namespace Pr22.Prins;

internal struct PR_PARM_PRAPI_CONVERTFID
{
    public LowString Card;

    public int fid;
}
