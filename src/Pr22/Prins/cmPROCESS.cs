/*
 * Pairs an int process id with an int status.
 */
namespace Pr22.Prins;

internal struct cmPROCESS
{
    public int ProcessId;

    public int Status;
}
