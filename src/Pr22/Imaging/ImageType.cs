/*
 * Internal set of four image kinds, valued zero to three in declaration order.
 */
namespace Pr22.Imaging;

internal enum ImageType
{
    Original,
    Document,
    Preview,
    Finger
}
