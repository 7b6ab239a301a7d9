/*
 * Moves arrays of Int32 and of bytes between managed arrays and the native variant. Every write
 * copies the array into a temporary unmanaged buffer and passes it to Create or Update with the
 * element size and count. The buffer is freed in a finally block whether or not the native call
 * fails. Reads take the length from NItems, and for bytes also from Size, then convert into a
 * matching buffer with GetData and copy the result back. A null input array is stored as an empty
 * array.
 */
using System;
using System.Runtime.InteropServices;

using Pr22.Prins;

namespace Pr22.Util
{
	public partial class Variant
	{
		public Variant(int id, int[] val)
		{
			CreateArray(id, null, val);
		}

		public Variant(string name, int[] val)
		{
			CreateArray(0, name, val);
		}

		public int[] IntArray
		{
			get
			{
				return ToIntArray();
			}
			set
			{
				UpdateArray(value);
			}
		}
		
		public static implicit operator int[] (Variant var)
		{
			return var.ToIntArray();
		}

		public Variant CreateArray(int id, string name, int[] varray)
		{
			if (varray == null)
			{
				varray = new Int32[0];
			}

			// Three ints, for example, take 12 bytes with a count of 3; an empty array gives a
			// zero-length allocation and a count of 0.
			IntPtr pData = Marshal.AllocHGlobal(sizeof(Int32)*varray.Length);
			
			try
			{
				Marshal.Copy(varray, 0, pData, varray.Length);
				Create(id, name, Types.IntArray, sizeof(Int32), pData, varray.Length);
			}
			finally
			{
				Marshal.FreeHGlobal(pData);
			}
			
			return this;
		}

		public Variant UpdateArray(int[] varray)
		{
			if (varray == null)
			{
				varray = new Int32[0];
			}

			IntPtr pData = Marshal.AllocHGlobal(sizeof(Int32)*varray.Length);

			try
			{
				Marshal.Copy(varray, 0, pData, varray.Length);
				Update(Types.IntArray, sizeof(Int32), pData, varray.Length);
			}
			finally
			{
				Marshal.FreeHGlobal(pData);
			}

	        return this;
		}

		public Int32[] ToIntArray()
		{
			int arraysize = NItems;
			// NItems reports 0 for an empty variant or on a library error, and either case returns
			// an empty array without calling GetData.
			if (arraysize <= 0)
			{
				return new Int32[0];
			}

			IntPtr pData = Marshal.AllocHGlobal(sizeof(Int32) * arraysize);
			Int32[] val = new Int32[arraysize];
			
			try
			{
				GetData(Types.IntArray, pData, sizeof(Int32) * arraysize, sizeof(Int32), arraysize);
				Marshal.Copy(pData, val, 0, arraysize);
			}
			finally
			{
				Marshal.FreeHGlobal(pData);
			}

			return val;
		}

		public Variant(int id, byte[] val)
		{
			CreateArray(id, null, val);
		}

		public Variant(string name, byte[] val)
		{
			CreateArray(0, name, val);
		}

		public byte[] ByteArray
		{
			get
			{
				return ToByteArray();
			}
			set
			{
				UpdateArray(value);
			}
		}
		
		public static implicit operator byte[] (Variant var)
		{
			return var.ToByteArray();
		}

		public Variant CreateArray(int id, string name, byte[] varray)
		{
			if (varray == null)
			{
				varray = new Byte[0];
			}

			IntPtr pData = Marshal.AllocHGlobal(varray.Length);

			try
			{
				Marshal.Copy(varray, 0, pData, varray.Length);
				// Bytes are stored as an unsigned array with one-byte elements, so the item count
				// equals the byte length.
				Create(id, name, Types.UintArray, 1, pData, varray.Length);
			}
			finally
			{
				Marshal.FreeHGlobal(pData);
			}

			return this;
		}

		public Variant UpdateArray(byte[] varray)
		{
			if (varray == null)
			{
				varray = new Byte[0];
			}

			IntPtr pData = Marshal.AllocHGlobal(varray.Length);

			try
			{
				Marshal.Copy(varray, 0, pData, varray.Length);
				Update(Types.UintArray, 1, pData, varray.Length);
			}
			finally
			{
				Marshal.FreeHGlobal(pData);
			}

			return this;
		}

		public Byte[] ToByteArray()
		{
			int arrayind = NItems;
			int itemsize = Size;

			// The byte length is items times item size, so a variant holding 3 items of size 4
			// reads back as 12 bytes. A product of zero or less returns an empty array.
			if ((arrayind * itemsize) <= 0)
			{
				return new Byte[0];
			}

			int arraysize = (arrayind *= itemsize);
			IntPtr pData = Marshal.AllocHGlobal(arraysize);
			Byte[] val = new Byte[arraysize];

			try
			{
				// The read asks for one-byte unsigned elements, as many as the computed byte
				// count.
				GetData(Types.UintArray, pData, arraysize, 1, arraysize);
				Marshal.Copy(pData, val, 0, arraysize);
			}
			finally
			{
				Marshal.FreeHGlobal(pData);
			}

			return val;
		}
	} // Variant
}
