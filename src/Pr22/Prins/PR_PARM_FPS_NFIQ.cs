/*
 * Pairs an int finger position with an int quality value.
 */
namespace Pr22.Prins;

internal struct PR_PARM_FPS_NFIQ
{
    public int Position;

    public int Quality;
}
