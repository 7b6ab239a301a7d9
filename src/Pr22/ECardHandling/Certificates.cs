using System;
using Pr22.Prins;

namespace Pr22.ECardHandling
{
	/// <summary>
	///     Certificate manager of a scope: global, a document reader, a card reader or a card.
	/// </summary>
	public class Certificates : IDisposable
	{
		/// <summary>
		///     Where the certificates belong.
		/// </summary>
		public enum Scope
		{
			/// <summary>All readers and cards.</summary>
			Global,
			/// <summary>A document reader.</summary>
			DocumentReader,
			/// <summary>A card.</summary>
			Card,
			/// <summary>A card reader.</summary>
			CardReader
		}

		readonly gxModule ApiHandle;
		internal readonly Scope scope;
		internal readonly string owner;
		bool Disposed;

		internal Certificates(gxModule handle, Scope scope, string owner)
		{
			ApiHandle = handle;
			this.scope = scope;
			this.owner = owner;
		}

		/// <summary>
		///     Releases the certificate manager.
		/// </summary>
		public void Dispose()
		{
			// Locking on the instance makes a repeated or concurrent Dispose do nothing. ApiHandle
			// comes from the constructor's caller and is not closed here.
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
}
