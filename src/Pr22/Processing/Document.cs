using System;
using Pr22.Prins;
using Pr22.Util;

namespace Pr22.Processing;

/// <summary>
///     The result of a processing: the fields found on a document or on an eCard.
/// </summary>
public class Document : IDisposable
{
    private readonly gxModule ApiHandle;
    private readonly Variant Root;
    private bool Disposed;

    internal Document(gxModule handle, Variant root)
    {
        ApiHandle = handle;
        Root = root;
    }

    /// <summary>
    ///     The document in generic form; its FieldList holds the fields.
    /// </summary>
    public Variant ToVariant()
    {
        return Root;
    }

    /// <summary>
    ///     Releases the resources of the document.
    /// </summary>
    public void Dispose()
    {
        lock (this)
        {
            if (!Disposed)
            {
                Root.Leave();
                Disposed = true;
                GC.SuppressFinalize(this);
            }
        }
    }
}
