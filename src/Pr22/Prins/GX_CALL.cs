using System;
using System.Runtime.InteropServices;
using Pr22.Exceptions;

namespace Pr22.Prins;

/// <summary>
///     The entry point into the native GX system (libgxsd.so).
/// </summary>
internal class GX_CALL
{
    /// <summary>
    ///     Calls a function of the GX system; nonzero means success.
    /// </summary>
    [DllImport("gxsd")]
    internal static extern int gx_call(int handle, int function, IntPtr param);

    internal static object CallDirect(int cmd, object parm)
    {
        return new GX_CALL().Call(default(gxHANDLE), cmd, parm);
    }

    /// <summary>
    ///     Copies the parameter (a struct, a boxed IntPtr or null) to native memory, calls, and returns it as the call left it.
    /// </summary>
    internal object Call(gxHANDLE h, int cmd, object parm)
    {
        if (parm == null)
        {
            CallNP(h, cmd, IntPtr.Zero);
            return null;
        }

        var isPtr = parm is IntPtr;
        var mem = Marshal.AllocHGlobal(isPtr ? IntPtr.Size : Marshal.SizeOf(parm));
        try
        {
            if (isPtr)
                Marshal.WriteIntPtr(mem, (IntPtr)parm);
            else
                Marshal.StructureToPtr(parm, mem, false);
            CallNP(h, cmd, mem);
            return isPtr ? Marshal.ReadIntPtr(mem) : Marshal.PtrToStructure(mem, parm.GetType());
        }
        finally
        {
            Marshal.FreeHGlobal(mem);
        }
    }

    internal void CallNP(gxHANDLE h, int cmd, IntPtr p)
    {
        if (gx_call(h.handle, cmd, p) == 0)
            General.ThrowException();
    }
}
