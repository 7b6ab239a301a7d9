/*
 * Public three-value page selector numbered zero to two in declaration order.
 */
namespace Pr22.Imaging;

public enum PagePosition
{
    Next,
    Current,
    First
}
