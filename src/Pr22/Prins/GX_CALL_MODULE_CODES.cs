/*
 * Internal module and handle call codes counted up from the Module group base, which OpenModule
 * equals.
 */
namespace Pr22.Prins;

internal enum GX_CALL_MODULE_CODES
{
    OpenModule = 268632064,
    CloseHandle = 268632066,
    RefHandle = 268632070,
    GetModuleInfo = 268632068,
    GetModuleProperty = 268632072,
    SetModuleProperty = 268632074,
    SaveModuleProperties = 268632078,
    /// <summary>
    /// GetModuleProperties has the same value as GetModuleProperty, so either name may appear when
    /// the value is converted to text.
    /// </summary>
    GetModuleProperties = 268632072,
    MPStartTransaction = 268632080,
    MPCommit = 268632081
}
