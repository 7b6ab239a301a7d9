/*
 * Parameter block for gx_call: page, light, type, decoding parameters and the image variant.
 */
namespace Pr22.Prins;

internal struct PR_PARM_PRAPI_DECODELATENTIMAGE
{
    public int Page;

    public int Light;

    public int Type;

    public LowString Decpar;

    public gxVARIANT Image;
}
