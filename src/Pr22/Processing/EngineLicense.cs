/*
 * Public license identifiers with explicit values in no numeric order; Unknown is zero, the
 * default for an unset field.
 */
namespace Pr22.Processing;

public enum EngineLicense
{
    MrzOcrBarcodeReading = 244,
    MrzOcrBarcodeReadingL = 116,
    MrzOcrBarcodeReadingF = 132,
    VizOcrCountry = 16,
    VizOcrRegion = 17,
    VizOcrWorld = 18,
    VizOcrAuthCountry = 19,
    VizOcrAuthRegion = 20,
    VizOcrAuthWorld = 21,
    PRSoftware = 161,
    PRAutoFill = 162,
    ECard = 236,
    HotelInterface = 250,
    Unknown = 0
}
