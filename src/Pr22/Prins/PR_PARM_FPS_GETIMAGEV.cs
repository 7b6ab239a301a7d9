/*
 * Three int selectors followed by a gxVARIANT named Img.
 */
namespace Pr22.Prins;

internal struct PR_PARM_FPS_GETIMAGEV
{
    public int Smode;

    public int Position;

    public int Type;

    public gxVARIANT Img;
}
