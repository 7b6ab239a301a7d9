/*
 * Parameter block for gx_call: filter string, device list pointer and device count.
 */
using System;

namespace Pr22.Prins;

internal struct PR_PARM_PRAPI_GETDEVICELIST
{
    public LowString Filter;

    public IntPtr Devices;

    public int DevicesCount;
}
