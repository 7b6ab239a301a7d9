/*
 * Parameter block for gx_call: card name and the file id to check.
 */
namespace Pr22.Prins;

internal struct PR_PARM_PRAPI_CHECKRFIDFILEHASH
{
    public LowString Card;

    public int FileId;
}
