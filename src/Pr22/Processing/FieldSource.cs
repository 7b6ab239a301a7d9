namespace Pr22.Processing {
  /// <summary>Field sources.</summary>
  public enum FieldSource {
    /// <summary>Invalid field ID.</summary>
    All        = 0,
    /// <summary>MRZ.</summary>
    Mrz        = 1000,
    /// <summary>Visual inspection</summary>
    Viz        = 2000,
    /// <summary>Barcode inspection</summary>
    Barcode    = 3000,
    /// <summary>Magnetic stripe</summary>
    MagStripe  = 4000,

    /// <summary>Electronic card</summary>
    ECard      = 0x400000,
  }
}
