namespace Pr22.ECardHandling {
  //// <summary>Identifies the level of authentication.</summary>
  public enum AuthLevel {
    /// <summary>
    /// Max is 0, so it is the default. StartRead upper-cases these names into the file selection
    /// string.
    /// </summary>
    Max=0,
    Min,
    Opt
  }
}
