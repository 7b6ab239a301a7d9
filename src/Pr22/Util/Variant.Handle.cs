/*
 * Releases the native handle at most once: Dispose and the finalizer both call Leave, which zeroes
 * the pointer so later calls do nothing.
 */
using System;

using Pr22.Prins;

namespace Pr22.Util
{
	public partial class Variant : IDisposable
	{
		~Variant()
		{
			try
			{
				Leave();
			}
			catch { }
		}

		public bool IsValid()
		{
			return _variant._variant != IntPtr.Zero;
		}

		public Variant Leave()
		{
			if (IsValid())
			{
				CallNP(GXI_VARIANT_LEAVE, _variant._variant);
			}

			_variant._variant = IntPtr.Zero;

			return this;
		}

		public void Dispose()
		{
			Leave();
			GC.SuppressFinalize(this);
		}
	} // Variant
}
