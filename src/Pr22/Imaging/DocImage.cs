using System;
using System.Drawing;
using Pr22.Util;
using Pr22.Prins;
using Pr22.Processing;

namespace Pr22.Imaging
{
	/// <summary>
	/// This class holds an image of a document or of a fingerprint.
	/// 
	/// It is used for the preview, for fingerprint image and for fully-processed documents. It implements the Dispose pattern; use the 
	/// <c>Dispose()</c> method when the object is no longer used.
	/// </summary>
	public class DocImage:IDisposable
	{
		private readonly Prins.gxModule ApiHandle;

		/// <summary>
		/// Light field number 0..3 (rf,lf,ls,forensic) that was used to capture the image, 255 if not applicable.
		/// </summary>
		public readonly Light Light;
		private readonly ImageType Type;
		internal int PageNumber;

		
		/// <summary>
		/// This property holds image data in generic form. The member is only valid if this object was created by an event.
		/// </summary>
		public readonly Variant Image;

        /// <summary>
        /// Constructs a <c>DocImage</c> object that holds the original image of the document.
        /// </summary>
        /// <param name="handle">The API handle of the caller.</param>
        /// <param name="image">The encapsulated variant that holds the image.</param>
        /// <param name="pageNumber">The page number of the document this image was obtained from (1 based).</param>
        internal DocImage(Prins.gxModule handle, Variant image, int pageNumber)
        {
            ApiHandle = handle;
            Type = ImageType.Original;
            // Ref takes this object's own reference to the variant, which Dispose or the finalizer
            // gives back with Leave. The caller keeps its own reference.
            Image = image.Ref();
            // The light comes from the first Light child of the image variant.
            Light = (Light)Image.GetChild((int)VariantId.Light, 0).ToInt();
            this.PageNumber = pageNumber;
        }
		
		/// <summary>
		/// Constructs a <c>DocImage</c> object that holds the a passed image.
		/// </summary>
		/// <param name="handle">The API handle of the caller.</param>
        /// <param name="image">The encapsulated variant that holds the image.</param>
        /// <param name="imageType">The type of the image given.</param>
		/// <param name="pageNumber">The page number of the document this image was obtained from (1 based).</param>
        internal DocImage(Prins.gxModule handle, Variant image, ImageType imageType, int pageNumber)
        {
            ApiHandle = handle;
            Type = imageType;
            Image = image.Ref();
            Light = (Light)Image.GetChild((int)VariantId.Light, 0).ToInt();
            this.PageNumber = pageNumber;
        }

        private bool Disposed;
		
		/// <summary>
		/// This methods releases all the resources occupied by this <c>DocImage</c> object.
		/// </summary>
		public void Dispose()
		{
			// The Disposed flag, checked under the lock, ensures Leave runs at most once, whether
			// called from Dispose or the finalizer.
			lock(this)if(!Disposed)
			{
				Image.Leave();
				Disposed = true;
				GC.SuppressFinalize(this);
			}
		}
		
		~DocImage()
		{
			// Exceptions are swallowed because an exception escaping a finalizer terminates the
			// process.
			try{
				if(!Disposed)
				{
					Image.Leave();
					Disposed = true;
				}
			}catch(Exception){}
		}
		/// <summary>
		/// This method returns an image encapsulated in a <c>DocImage</c> object as an standard <c>Bitmap</c> object.
		/// 
		/// Notes:
		/// <list type="bullet">
		/// <item><description>This method is easier to call than <c>GetImage</c>, but it does not allow to determine the light field that was used to create the image and the resolution of the scanned card cannot be queried.</description></item>
		/// <item><description>The returned <c>Bitmap</c> object uses the 24bpp pixel format (<c>PixelFormat.Format24bpp</c>). Thus, if image processing is performed with low-level <c>Bitmap</c> methods (e.g. <c>LockBits</c>), a processing of 24bpp data is required, and additionally creation of non-square images and negative images (Scale &lt; 0 indicates a negative pixel width or image height) might not by supported.</description></item>
		/// </list>
		/// </summary>
		/// <returns>Returns a <c>Bitmap</c> instance that represents the image data of the <c>DocImage</c> object.</returns>
		public Bitmap ToBitmap()
        {
            return this.GetImage().ToBitmap();
        }

        /// <summary>
        /// This methods extracts image data from a DocImage instance and returns it in a <c>RawImage</c> object.
        ///
        /// Note: The type of the image returned by this method is <c>Scale_Both_BW</c> even in case the image was taken from the <c>Document</c> object.
        /// </summary>
        /// <returns>A <c>RawImage</c> object that encapsulates the image.</returns>
		public RawImage GetImage()
        {
            RawImage i = new RawImage();
            // Original images convert the stored variant directly. Other types are fetched again
            // from the native side by page, light and type. The fetched variant is disposed once
            // FromVariant returns.
            if (Type == ImageType.Original) return i.FromVariant(Image);
            else
            {
                Prins.PR_PARM_PRAPI_GETIMAGE_V GetImageParmV = default(Prins.PR_PARM_PRAPI_GETIMAGE_V);
				GetImageParmV.Page = PageNumber;
                GetImageParmV.Light = (int)Light;
                GetImageParmV.Type = (int)Type;
                GetImageParmV = (Prins.PR_PARM_PRAPI_GETIMAGE_V)ApiHandle.Call((int)ApiCallCodes.GetImageV, GetImageParmV);
				using (Variant img = new Variant(GetImageParmV.Img)) {
	                return i.FromVariant(img);
				}
            }
        }
		
		/// <summary>
		/// Returns a <c>DocImage</c> object representing an == inverted negative image of the document. 
		/// 
		/// This approximately nullifies any preprocessing to the image and allows to view the the document image as it was captured from the light fields.
		/// </summary>
		/// <returns>A <c>DocImage</c> object representing the negative document image.</returns>
		public DocImage DocView()
		{
			// The new object takes its own reference to the same variant, so each DocImage must be
			// disposed separately.
			return new DocImage(ApiHandle, Image, ImageType.Document, PageNumber);
		}
		
		/// <summary>
		/// This method creates a <c>Page</c> object that supports queries or a <c>Document</c> view on the image contained in a <c>DocImage</c> object.
		/// </summary>
		/// <returns>A <c>Page</c> instance from the <c>Pr22.Processing</c> namespace containing the image.</returns>
        public Page ToPage()
        {
			Variant ImgList = new Variant((int)VariantId.ImageList, Variant.ListT.List);
			ImgList.AddListItem(Image);
            return new Page(ApiHandle, PageNumber, ImgList);
        }
		
		/// <summary>
		/// This method performs the decoding of latent images or image documents.
		/// </summary>
		/// <param name="decodingParams">String with decoding parameters.</param>
		public RawImage GenerateLatentImage(string decodingParams)
		{
			// The parameter string only needs to stay alive for the native call, so it is released
			// before the result is converted.
			Prins.PR_PARM_PRAPI_DECODELATENTIMAGE GenerateLatentImageParm = default(Prins.PR_PARM_PRAPI_DECODELATENTIMAGE);
			using (Prins.SysString Decpar = new Prins.SysString(decodingParams)) {
				GenerateLatentImageParm.Decpar = Decpar;
				GenerateLatentImageParm.Light = (int)Light;
				GenerateLatentImageParm.Page = PageNumber;
				GenerateLatentImageParm.Type = (int)Type;
				GenerateLatentImageParm = (Prins.PR_PARM_PRAPI_DECODELATENTIMAGE)ApiHandle.Call((int)ApiCallCodes.DecodeLatentImage, GenerateLatentImageParm);
			}
			RawImage rv = new RawImage();
			using (Util.Variant img = new Util.Variant(GenerateLatentImageParm.Image)) {
				return rv.FromVariant(img);
			}
		}
		
		/// <summary>
		/// This method performs read or query operations on the image stored in a <c>DocImage</c> object.
		/// </summary>
		/// <param name="readingParams">Object with reading operations and their parameters.</param>
		public Document ReadField(Variant readingParams)
		{
			Prins.PR_PARM_PRAPI_GETOCR_V ReadFieldParm = default(Prins.PR_PARM_PRAPI_GETOCR_V);
			ReadFieldParm.Light = (int)Light;
			ReadFieldParm.Page = PageNumber;
			ReadFieldParm.Type = (int)Type;
			// Doc starts as a null variant, and the variant filled in by the native call is handed
			// to the returned Document.
			ReadFieldParm.Doc._variant = IntPtr.Zero;
			ReadFieldParm.Params = readingParams._variant;
			ReadFieldParm = (Prins.PR_PARM_PRAPI_GETOCR_V)ApiHandle.Call((int)ApiCallCodes.GetOCRV, ReadFieldParm);
			return new Processing.Document(ApiHandle, new Util.Variant(ReadFieldParm.Doc));
		}
	}
}
