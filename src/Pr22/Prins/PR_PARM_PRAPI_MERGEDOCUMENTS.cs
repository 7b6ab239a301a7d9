/*
 * Two document variants followed by an int relation value.
 */
namespace Pr22.Prins;

internal struct PR_PARM_PRAPI_MERGEDOCUMENTS
{
    public gxVARIANT Doc1;

    public gxVARIANT NDoc;

    public int Relation;
}
