/*
 * Wraps a single document gxVARIANT, so the struct is one pointer wide.
 */
namespace Pr22.Prins;

internal struct PR_PARM_PRAPI_GETDOCUMENTROOT_V
{
    public gxVARIANT Document;
}
