namespace Pr22.Task;

/// <summary>
///     Biometric capture processes of a fingerprint scanner.
/// </summary>
public enum Progress
{
    /// <summary>
    ///     Capture started by the application.
    /// </summary>
    CF100 = 1,

    /// <summary>
    ///     Capture started by the scanner when the fingers are in place.
    /// </summary>
    FP_AUTO = 2
}
