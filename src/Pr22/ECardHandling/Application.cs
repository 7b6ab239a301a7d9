namespace Pr22.ECardHandling {
  //// <summary>Identifies the type of eCard-Application.</summary>
  public enum Application {
    /// <summary>Any application.</summary>
    None=0,
    /// <summary>A travel-document of type passport.</summary>
    Passport,
    /// <summary>An ID-card.</summary>
    ID,
    /// <summary>An electronic signature.</summary>
    Sign,
    /// <summary>Represents an automotive document.</summary>
    ISODL,
	/// <summary>Represents a NFC tag.</summary>
    NFC,
	/// <summary>
	/// EDL gets the next implicit value, 6.
	/// </summary>
	EDL
  }
}
