/*
 * Two int fields, NBlocks followed by SBlock.
 */
namespace Pr22.Prins;

internal struct PR_PARM_PRAPI_GETUSERDATAINFO
{
    public int NBlocks;

    public int SBlock;
}
