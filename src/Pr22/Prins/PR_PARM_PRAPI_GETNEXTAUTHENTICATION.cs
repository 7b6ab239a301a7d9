/*
 * Parameter block for gx_call: card name, force-next flag and process name.
 */
namespace Pr22.Prins;

internal struct PR_PARM_PRAPI_GETNEXTAUTHENTICATION
{
    public LowString Card;

    public int ForceNext;

    public int ProcessName;
}
