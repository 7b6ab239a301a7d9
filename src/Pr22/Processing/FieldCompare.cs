/*
 * Public struct pairing two field references with an int confidence.
 */
namespace Pr22.Processing;

public struct FieldCompare
{
    public FieldReference field1;

    public FieldReference field2;

    public int confidence;
}
