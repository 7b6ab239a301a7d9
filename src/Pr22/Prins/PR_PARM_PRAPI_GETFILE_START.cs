/*
 * Parameter block for gx_call: card name, file id and request id.
 */
namespace Pr22.Prins;

internal struct PR_PARM_PRAPI_GETFILE_START
{
    public LowString Card;

    public int FileId;

    public int ReqId;
}
