namespace Pr22.Util {
  /// <summary>
  /// States are explicit 0 to 5. Only Present is documented as ready for verification.
  /// </summary>
  public enum PresenceState {
    /// <summary>
    /// Zero, so an unset PresenceState reads as Empty.
    /// </summary>
    Empty = 0,

    /// <summary>Slot is moving (or gliding) into
    /// the track until the document or shuttle is ready for detection.
    /// The document is not yet present.</summary>
    Moving = 1,

    /// <summary>A document was found, however
    /// the document is missing the border threshold.</summary>
    NoMove = 2,

    /// <summary>A document is present, however
    /// maculations tampered the border threshold. </summary>
    Dirty = 3,

    /// <summary>A document is present and ready for verification.</summary>
    Present = 4,

    /// <summary>
    /// Transition state. This state is set before automatically
    /// moving the shuttle back. This state is only set when the
    /// document is sensored.
    /// </summary>
    Preparing = 5
  }
}
