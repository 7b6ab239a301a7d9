/*
 * Holds one int, lastpage, as its only field.
 */
namespace Pr22.Prins;

internal struct PR_PARM_PRAPI_RESETDOCUMENT
{
    public int lastpage;
}
