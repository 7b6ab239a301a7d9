/*
 * Internal fingerprint-scanner call codes, all lying just above the shared group base value.
 */
namespace Pr22.Prins;

internal enum FpsApiCallCodes
{
    GROUPFPSAPI = 537395200,
    IsCalibrated = 537395261,
    /// <summary>
    /// Members are not in value order; CaptureStart is one above Capture, so code must go by name,
    /// not by position.
    /// </summary>
    CaptureStart = 537395337,
    Capture = 537395336,
    TestPresence = 537395263,
    CapturePreview = 537395264,
    TestPower = 537395269,
    TestButton = 537395270,
    GetButtonEvent = 537395284,
    GetFieldImageV = 537395307,
    GetImageV = 537395330,
    ResetFingerList = 537395338,
    FingersToNist = 537395339,
    FingersToNistMem = 537395341,
    NistFingerQuality = 537395350,
    FingerMinutiaToMem = 537395388,
    GetEvent = 537395395
}
