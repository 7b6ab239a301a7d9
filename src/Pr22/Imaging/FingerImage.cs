using System;
using System.Drawing;
using Pr22.Util;

namespace Pr22.Imaging
{
	/// <summary>
	/// This class holds the image of a finger captured by a fingerprint scanner.
	/// </summary>
	public class FingerImage : IDisposable
	{
		private readonly Prins.gxModule ApiHandle;
		private bool Disposed;

		/// <summary>
		/// The finger on the image.
		/// </summary>
		public readonly FingerPosition Position;

		/// <summary>
		/// How the finger was captured.
		/// </summary>
		public readonly ImpressionType Impression;

		/// <summary>
		/// This property holds image data in generic form.
		/// </summary>
		public readonly Variant Image;

		internal FingerImage(Prins.gxModule handle, Variant image, FingerPosition position, ImpressionType impression)
		{
			ApiHandle = handle;
			Image = image;
			Position = position;
			Impression = impression;
		}

		/// <summary>
		/// This methods releases all the resources occupied by this <c>FingerImage</c> object.
		/// </summary>
		public void Dispose()
		{
			lock (this) if (!Disposed)
			{
				Image.Leave();
				Disposed = true;
				GC.SuppressFinalize(this);
			}
		}

		/// <summary>
		/// Returns the image of the finger as a standard <c>Bitmap</c> object.
		/// </summary>
		public Bitmap ToBitmap()
		{
			return GetImage().ToBitmap();
		}

		/// <summary>
		/// Returns the image of the finger in a <c>RawImage</c> object.
		/// </summary>
		public RawImage GetImage()
		{
			return new RawImage().FromVariant(Image);
		}
	}
}
