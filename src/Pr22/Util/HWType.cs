/*
 * Device kinds; implicit values run from Peripherals 0 to MagneticReader 4.
 */
namespace Pr22.Util {
  public enum HWType {
    Peripherals,

    Scanner,
    RFIDReader,
    ContactReader,
    MagneticReader
  }
}
