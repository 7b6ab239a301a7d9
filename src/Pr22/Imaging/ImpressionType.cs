/*
 * Public choice between two impression kinds, with Plain as zero and Rolled as one.
 */
namespace Pr22.Imaging;

public enum ImpressionType
{
    Plain,
    Rolled
}
