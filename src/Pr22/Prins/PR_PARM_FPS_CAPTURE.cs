/*
 * Five int capture settings, from Timeout first to ReqId last.
 */
namespace Pr22.Prins;

internal struct PR_PARM_FPS_CAPTURE
{
    public int Timeout;

    public int Quality;

    public int Mode;

    public int FingerList;

    public int ReqId;
}
