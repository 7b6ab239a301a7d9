/*
 * Wraps a native GX module handle. The constructor opens the module by name and property group.
 * Call forwards commands with that handle through GX_CALL, and the property methods pass names and
 * values as native strings. Close releases the handle once.
 */
namespace Pr22.Prins;

/// <summary>
///     A module of the GX system, e.g. "prapi", with its properties.
/// </summary>
internal class gxModule
{
    /// <summary>
    /// A zero handle means the module is not open; IsValid and Close test for it.
    /// </summary>
    private gxHANDLE handle;
    private readonly GX_CALL gx = new GX_CALL();

    public gxModule(string module, string proppath)
    {
        var parm = new GX_PARM_OPENMODULE();
        using (var mod = new SysString(module))
        using (var group = new SysString(proppath))
        {
            parm.modulename = mod;
            parm.groupname = group;
            // The struct is copied to native memory and the returned copy carries the filled-in
            // handle. The strings stay alive until the using blocks end, after the call.
            parm = (GX_PARM_OPENMODULE)GX_CALL.CallDirect((int)GX_CALL_MODULE_CODES.OpenModule, parm);
        }
        handle = parm.handle;
    }

    public object Call(int cmd, object parm)
    {
        return gx.Call(handle, cmd, parm);
    }

    public void SetProperty(string name, string value)
    {
        var parm = new GX_PARM_SETMODULEPROPERTY();
        using (var n = new SysString(name))
        using (var v = new SysString(value))
        {
            parm.name = n;
            parm.value = v;
            Call((int)GX_CALL_MODULE_CODES.SetModuleProperty, parm);
        }
    }

    public string GetProperty(string name)
    {
        // maxlen matches the 1024-character buffer allocated below, so the native side knows the
        // room available.
        var parm = new GX_PARM_GETMODULEPROPERTY { maxlen = 1024 };
        using (var n = new SysString(name))
        using (var v = SysString.Alloc(1024))
        {
            parm.name = n;
            parm.value = v;
            Call((int)GX_CALL_MODULE_CODES.GetModuleProperty, parm);
            return v.ToString();
        }
    }

    public void SetIntProperty(string name, int value)
    {
        SetProperty(name, value.ToString());
    }

    public int GetIntProperty(string name)
    {
        // int.Parse throws FormatException when the property text is not a decimal integer.
        return int.Parse(GetProperty(name));
    }

    public bool IsValid()
    {
        return handle.handle != 0;
    }

    public void Close()
    {
        if (!IsValid())
            return;
        GX_CALL.CallDirect((int)GX_CALL_MODULE_CODES.CloseHandle, new GX_PARM_CLOSEHANDLE { handle = handle });
        // Clearing the handle makes a later Close return early instead of closing twice.
        handle.handle = 0;
    }
}
