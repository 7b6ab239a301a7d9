namespace Pr22.Processing {
  /// <summary>
  /// Each group has a base (Ok 0, Warning 100, Error 200) followed by its specific codes. A new
  /// code belongs in its group's hundred.
  /// </summary>
  public enum Status {
    // good
    Ok = 0,

    /// <summary>
    /// The result contains no checksum to verity.
    /// </summary>
    NoChecksum     = 1,

    // suspicious
    Warning        = 100,

    /// <summary>
    /// This error indicates that the data on the document
    /// has been tampered with. 
    /// </summary>
    DataIntegrity  = 101,

    /// <summary>
    /// This warning indicates a lower confidence
    /// value than the normal value.
    /// </summary>
    OCRWarning     = 102,

    // bad
    Error           = 200,
    InvalidChar     = 201,

    /// <summary>
    /// The calculated checksum differs
    /// from the checksum value at the end of the field.
    /// </summary>
    InvalidChecksum = 202,

    /// <summary>
    /// The correct checksum could not be
    /// determined. There might be more than one correct checksum.
    /// </summary>
    ChecksumError   = 203,
  }
}
