/*
 * Internal raw-image call codes counted up from the RawImage group base, which GetPixelSize
 * equals; members are not listed in value order.
 */
namespace Pr22.Prins;

internal enum GX_CALL_RAWIMAGE_CODES
{
    AllocImage = 285474823,
    CreateImage = 285474827,
    IsValidImage = 285474838,
    RefImage = 285474825,
    UnrefImage = 285474826,
    GetPixelSize = 285474816,
    ConvertImage = 285474828,
    ImageToVariant = 285474850,
    ImageFromVariant = 285474851,
    LoadRawPixels = 285474836,
    SaveRawPixels = 285474837,
    SaveImage = 285474857,
    DuplicateImage = 285474849
}
