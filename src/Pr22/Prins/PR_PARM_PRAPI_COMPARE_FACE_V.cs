/*
 * Int page and face number followed by a document variant.
 */
namespace Pr22.Prins;

internal struct PR_PARM_PRAPI_COMPARE_FACE_V
{
    public int Page;

    public int FaceNo;

    public gxVARIANT Document;
}
