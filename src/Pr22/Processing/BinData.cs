using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

namespace Pr22.Processing
{	
	/// <summary>
	/// This class is used for storing image data in generic formats or for storing arbitrary other generic data, like ISO data or barcodes.
	/// </summary>
	public class BinData
	{
		private string _DataFormat;
		private byte[] _RawData;
		private string _FileName;
		private string _Comment;
		
		/// <summary>
		/// Creates an empty instance of <c>BinData</c>.
		/// </summary>
		public BinData()
		{
			_DataFormat = null;
			_RawData = new byte[0];
			_FileName = "";
			_Comment = "";
		}
		/// <summary>
		/// Creates an instance of <c>BinData</c> that contains the binary data given by <c>data</c>. The constructor tries to recognize the data format.
		/// Which image formats are supported depends on whether the properties are appropriately set, see the <c>generic_image_format</c> property of the API for more information.
		/// However, the internal formats <c>bmp</c>, <c>jpg</c>, <c>png</c> and <c>'alf'</c> (ASCII-latent format) are supported in any case.
		/// Other arbitrary data that is printable or textual can be processed with Passlib (e.g. ISO minutiae data in ASCII text format or barcode data).
		/// </summary>
		/// <param name="data">Binary data to store in this <c>BinData</c> instance.</param>
		public BinData(byte[] data)
		{
			_DataFormat = null;
			// The array is stored, not copied, so later changes made by the caller are visible
			// here.
			_RawData = data;
			_FileName = "";
			_Comment = "";
		}
		
		internal BinData(byte[] data, string comment)
		{
			_DataFormat = null;
			_RawData = data;
			_FileName = "";
			_Comment = comment;
		}
		
		/// <summary>
		/// Contains a string identifying the format of the data stored in this object (e.g. 'bmp', 'jpg', 'wsq' or 'atf'), but is only set for image data,
		/// i. e. it will be empty if the data is in any other format.
		/// </summary>
        /// <remarks>This member is lazily evaluated, thus the format of the underlying binary data won't get determined until this member is first accessed.</remarks>
        public string DataFormat
		{
			get
			{
				if (_DataFormat == null)
				{
					// Set to "" before detection, so a failed detection leaves "" and is not
					// attempted again.
					_DataFormat = "";
					// A module is opened for each detection and closed in finally.
					Prins.gxModule ApiHandle = new Prins.gxModule("prapi", "default");
					Prins.PR_PARM_PRAPI_GETDATAFORMAT GetDataFormatParm = default(Prins.PR_PARM_PRAPI_GETDATAFORMAT);
					GetDataFormatParm.Buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(_RawData.Length);
					GetDataFormatParm.Buflen = _RawData.Length;
					// 20 characters, matching FormatLen below, which counts characters rather than
					// bytes.
					Prins.SysString Format = Prins.SysString.Alloc(20);
					GetDataFormatParm.Format = Format;
					GetDataFormatParm.FormatLen = 20;
					try
					{
						// The whole payload is copied to native memory for every detection.
						System.Runtime.InteropServices.Marshal.Copy(_RawData, 0, GetDataFormatParm.Buffer, GetDataFormatParm.Buflen);
						GetDataFormatParm = (Prins.PR_PARM_PRAPI_GETDATAFORMAT)ApiHandle.Call((int)Prins.CommonCallCodes.GetDataFormat, GetDataFormatParm);
						_DataFormat = Format.ToString();
					}
					finally
					{
						System.Runtime.InteropServices.Marshal.FreeHGlobal(GetDataFormatParm.Buffer);
						Format.Dispose();
						ApiHandle.Close();
					}
				}
				return _DataFormat;
			}
		}
		
		/// <summary>
		/// Access to internal member for the API.
		/// </summary>
		/// <remarks>For internal use only. Do not use.</remarks>
		internal byte[] RawData
		{
			get { return _RawData; }
		}
		
		/// <summary>
		/// Filename of the file from which the data was loaded.
		/// </summary>
		/// <remarks>For internal use only. Do not use. This member might be removed in future releases.</remarks>
		internal string FileName
		{
			get { return _FileName; }
		}
		/// <summary>
		/// Reserved.
		/// </summary>
		/// <remarks>For internal use only. Do not use. This member might be removed in future releases.</remarks>
		internal string Comment
		{
			get { return _Comment; }
		}
		
		/// <summary>
		/// Loads binary data from a file into this <c>BinData</c> instance. All data loaded must be in some recognized image format, or must be printable or textual.
		/// Which image formats are supported depends on whether the properties are appropriately set, see the <c>generic_image_format</c> property of the API for more information.
		/// However, the internal formats <c>bmp</c>, <c>jpg</c>, <c>png</c> and <c>'alf'</c> (ASCII-latent format) are supported in any case.
		/// Other arbitrary data that is printable or textual can be processed with Passlib (e.g. ISO minutiae data in ASCII text format or barcode data).
		/// </summary>
		/// <param name="fileName"> The name of the file from which the data should be loaded. </param>
		/// <returns> Returns itself. </returns>
		/// <exception cref="System.IO.FileNotFoundException">If the file specified by <paramref name="fileName"/> cannot be found.</exception>
		public BinData Load(string fileName)
		{
			_RawData = System.IO.File.ReadAllBytes(fileName);
			_FileName = fileName;
			// Cleared so the format is detected again for the new data.
			_DataFormat = null;
			_Comment = "";
			return this;
		}
		/// <summary>
		/// Saves the data that is stored in this <c>BinData</c> instance into a file identified by the given <paramref name="fileName"/>. Any existing file will be overwritten.
		/// </summary>
		/// <param name="fileName"> The file name into which the data should be saved. </param>
		/// <returns> Returns itself. </returns>
		/// <exception cref="System.IO.DirectoryNotFoundException">If the filename does not specify a valid path.</exception>
		public BinData Save(string fileName)
		{
			System.IO.File.WriteAllBytes(fileName, _RawData);
			return this;
		}
		/// <summary>
		/// Interprets the given string as ANSI string and copies it into this <c>BinData</c> instance.
		/// </summary>
		/// <param name="str"> The string to be stored in this <c>BinData</c> instance. </param>
		/// <returns> Returns itself. </returns>
		public BinData SetString(string str)
		{
			// Encoding.Default is the ANSI code page on .NET Framework and UTF-8 on .NET Core. The
			// format is set to "txt" directly, which skips detection.
			_RawData = System.Text.Encoding.Default.GetBytes(str);
			_FileName = "";
			_DataFormat = "txt";
			_Comment = "";
			return this;
		}
		/// <summary>
		/// Joins a vector of strings into one string separated by linebreaks and copies it into this <c>BinData</c> instance.
		/// </summary>
		/// <param name="strlist"> The list of strings to be stored in this <c>BinData</c> instance separated by linebreaks. </param>
		/// <returns> Returns itself. </returns>
		public BinData SetString(List<string> strlist)
		{
			string s = "";
			// ["a","b"] becomes "a\nb\n", and the trailing break is removed to give "a\nb". An
			// empty list gives "".
			foreach (string ss in strlist) s += ss + "\n";
			return SetString(s.Length == 0 ? s : s.Remove(s.Length-1));
		}
		/// <summary>
		/// Deletes all stored data and sets the data according to the byte array given. The format of the internal binary data is not verified in this method.
		/// </summary>
		/// <param name="arr"> The byte array containing the binary data to be copied to this <c>BinData</c> instance.</param>
		/// <returns> Returns itself. </returns>
		public BinData SetByteArray(byte[] arr)
		{
			// Cleared so the format is detected again for the new data.
			_DataFormat = null;
			_RawData = arr;
			_FileName = "";
			_Comment = "";
			return this;
		}
		/// <summary>
		/// Copies all data stored in this <c>BinData</c> instance to a <c>byte[]</c>.
		/// </summary>
		/// <returns>A <c>byte[]</c> containing all data.</returns>
		public byte[] ToByteArray()
		{
			// Returns the stored array itself, not a copy.
			return _RawData;
		}

        /// <summary>
        /// Interprets this <c>BinData</c> instance as ANSI string and returns it.
        /// </summary>
        /// <returns>Returns the ANSI decoded string</returns>
		public override string ToString()
		{
			return System.Text.Encoding.Default.GetString(ToByteArray());
		}
	}
}
