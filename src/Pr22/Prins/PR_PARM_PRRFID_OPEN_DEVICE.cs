/*
 * Parameter block for gx_call: device name and device info pointer.
 */
using System;

namespace Pr22.Prins;

internal struct PR_PARM_PRRFID_OPEN_DEVICE
{
    public LowString Device;

    public IntPtr Devinfo;
}
