/*
 * Numbers the authentication processes from zero in declaration order; ECard casts these to and
 * from the module's process codes.
 */
namespace Pr22.ECardHandling {
  //// <summary>Identifies an authentication process.</summary>
  public enum AuthProcess {
    None=0,
    Passive,
    Terminal,
    PACE,
    BAC,
    Chip,
    Active,
    SelectApp,
    BAP,
    Block,
    InitTerminal,
    CompleteTerminal,
    StorageCard
  }
}
