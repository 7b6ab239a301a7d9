using System;
using System.Runtime.InteropServices;

using Pr22.Prins;

namespace Pr22.Util
{
    /// <summary>
    /// Class for placing various data types into the special variant container (variant)
    /// </summary>
	public partial class Variant
	{
        /// <summary>
        /// Constructor, sets the identifier and a Frame value
        /// </summary>
        /// <param name="id">Variant ID</param>
        /// <param name="val">Frame</param>
		public Variant(int id, Frame val)
		{
			Create(id, null, val);
		}

        /// <summary>
        /// Constructor, sets the name and a Frame value
        /// </summary>
        /// <param name="name">Name of the variant</param>
        /// <param name="val">Frame</param>
        public Variant(string name, Frame val)
		{
			Create(0, name, val);
		}

        /// <summary>
        /// Property, used to set or retrieve Frame data from an opaque container
        /// </summary>
		public Frame Frame
		{
			get
			{
				return ToFrame();
			}
			set
			{
				Update(value);
			}
		}

        /// <summary>
        /// Implicit conversion that reads the Frame value from the container
        /// </summary>
        /// <param name="var">Container</param>
        /// <returns>Container implicitly converted to Frame type</returns>
        public static implicit operator Frame(Variant var)
		{
			return var.ToFrame();
		}

        /// <summary>
        /// The method sets the identifier and data in an opaque container
        /// </summary>
        /// <param name="id">Variant ID</param>
        /// <param name="name">Name of the variant</param>
        /// <param name="frame">Frame</param>
        /// <returns>Container</returns>
		public Variant Create(int id, string name, Frame frame)
		{
			// Stored as exactly 8 Int32 items of 4 bytes each. This relies on Frame marshalling to
			// 32 bytes, since only SizeOf(frame) bytes are allocated.
			IntPtr pData = Marshal.AllocHGlobal(Marshal.SizeOf(frame));

			try
			{
				// The buffer is freshly allocated, so there is nothing old to delete.
				Marshal.StructureToPtr(frame, pData, false);
				Create(id, name, Types.IntArray, sizeof(Int32), pData, 8);
			}
			finally
			{
				Marshal.FreeHGlobal(pData);
			}

			return this;
		}

        /// <summary>
        /// The method updates the data in an opaque container
        /// </summary>
        /// <param name="frame">Frame</param>
        /// <returns>Container</returns>
		public Variant Update(Frame frame)
		{
			// Must use the same 8 x Int32 layout as Create, or ToFrame will misread the value.
			IntPtr pData = Marshal.AllocHGlobal(Marshal.SizeOf(frame));

			try
			{
				Marshal.StructureToPtr(frame, pData, false);
				Update(Types.IntArray, sizeof(Int32), pData, 8);
			}
			finally
			{
				Marshal.FreeHGlobal(pData);
			}

			return this;
		}

        /// <summary>
        /// Method, used to retrieve Frame from the container
        /// </summary>
        /// <returns>Frame</returns>
		public Frame ToFrame()
		{
			// Always reads 32 bytes as 8 Int32 items, whatever NItems the variant reports.
			IntPtr pData = Marshal.AllocHGlobal(8*sizeof(Int32));
			Frame val = new Frame();

			try
			{
				GetData(Types.IntArray, pData, 8*sizeof(Int32), sizeof(Int32), 8);
				val = (Frame)Marshal.PtrToStructure(pData, typeof(Frame));
			}
			finally
			{
				Marshal.FreeHGlobal(pData);
			}

			return val;
		}
	}
}
