using System;
using Pr22.Prins;

namespace Pr22;

/// <summary>
///     The recognition engine of a document reader.
/// </summary>
public class Engine : IDisposable
{
    private readonly gxModule ApiHandle;
    private bool Disposed;

    internal Engine(gxModule handle)
    {
        ApiHandle = handle;
    }

    /// <summary>
    ///     Releases the engine.
    /// </summary>
    public void Dispose()
    {
        lock (this)
        {
            if (!Disposed)
            {
                Disposed = true;
                GC.SuppressFinalize(this);
            }
        }
    }
}
