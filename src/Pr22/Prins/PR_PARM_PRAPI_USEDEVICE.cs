/*
 * Parameter block for gx_call: device name and usage mode.
 */
namespace Pr22.Prins;

internal struct PR_PARM_PRAPI_USEDEVICE
{
    public LowString Device;

    public int Mode;
}
