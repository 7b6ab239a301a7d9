/*
 * Document variant, int field code and index, then an image variant.
 */
namespace Pr22.Prins;

internal struct PR_PARM_PRAPI_GETFIELDIMAGE_V
{
    public gxVARIANT Doc;

    public int FieldCode;

    public int Index;

    public gxVARIANT Img;
}
