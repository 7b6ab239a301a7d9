/*
 * Int page, light and type followed by an image variant; Light here is an int, not the Light enum,
 * so values need a cast.
 */
namespace Pr22.Prins;

internal struct PR_PARM_PRAPI_GETIMAGE_V
{
    public int Page;

    public int Light;

    public int Type;

    public gxVARIANT Img;
}
