/*
 * Internal call codes for common device operations, each given as an explicit integer that counts
 * up from a group base value.
 */
namespace Pr22.Prins;

internal enum CommonCallCodes
{
    /// <summary>
    /// GROUPPRAPI has the same value as GROUPFPSAPI in FpsApiCallCodes.
    /// </summary>
    GROUPPRAPI = 537395200,
    UserDataInfo = 537395294,
    ReadUserData = 537395295,
    WriteUserData = 537395296,
    GetDataFormat = 537395402,
    GROUPCOMMON = 537444352,
    /// <summary>
    /// GetDeviceList equals GROUPCOMMON, so a switch cannot hold both names and converting the
    /// value to text may give either.
    /// </summary>
    GetDeviceList = 537444352,
    UseDevice = 537444353,
    SetEventFunction = 537444354,
    GetDeviceInfo = 537444355,
    SelfTest = 537444356,
    GetProcStatus = 537444357,
    StopProc = 537444358,
    WaitProc = 537444359,
    Suspend = 537444360,
    WakeUp = 537444361,
    SetStatus = 537444362,
    BlinkStatus = 537444363,
    StartFrvTask = 537444367
}
