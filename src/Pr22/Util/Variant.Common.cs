/*
 * Core of the managed wrapper around a native variant handle: the handle field, the type codes,
 * the info properties and the scalar conversions. ID, Name, Type, Size and NItems each issue a
 * separate native info query, and on a library error they return -1, an empty string, Null or 0
 * instead of throwing. Each scalar Create, Update and To method passes one value through a
 * temporary unmanaged buffer to the shared Create, Update and GetData helpers, and frees that
 * buffer in finally. Duplicate and the copy constructor ask for a native copy, while Ref and the
 * internal constructors wrap an existing handle.
 */
using System;
using System.Runtime.InteropServices;

using Pr22.Exceptions;
using Pr22.Prins;

namespace Pr22.Util
{
	public partial class Variant : IDisposable
	{
		/// <summary>
		/// A default value has a zero pointer, which IsValid treats as no variant; Leave puts the
		/// field back into that state.
		/// </summary>
		internal gxVARIANT _variant = default(gxVARIANT);

		/// <summary>
		/// Holds no native variant until a Create call gives it one.
		/// </summary>
		public Variant()
		{
		}

		/// <summary>
		/// Used only to pick the Null constructors; the value passed is not read.
		/// </summary>
		public enum NullT
		{
			Null = (int)Types.Null,
		}

		/// <summary>
		/// Basic codes use the low bits and the Array flag adds 0x40, so IntArray is 0x40 | 0x1 =
		/// 0x41. Composite codes start at 0x81.
		/// </summary>
		public enum Types
		{
			// Basic data types

			Null = 0x0,
			Int = 0x1,          // int32/64_t/bytes
			Uint = 0x2,         // uint32/64_t/bytes
			Float = 0x3,        // float/double
			DateTime = 0x4,     // calendar-based date/time

			// Decorators

			Array = 0x40,       // An indexed container of basic types: similar to int[size]
			IntArray = Array | Int,
			UintArray = Array | Uint,
			FloatArray = Array | Float,
			DateTimeArray = Array | DateTime,
			
			List = 0x80,        // An indexed container of primitive types and composite types: similar to List<int>

			// Composite data types

			Binary = 0x81,      // raw binary memory, same as Bytes[]
			Ascii = 0x82,       // Ascii string: char[]
			Unicode = 0x83,     // Unicode string: wchar_t[]
			Container = 0x84,	// A container that can contain child items: like a lightweight tree

			// Extended array of decorated complex type: 0x1000|Complex
			ACAscii = 0x1000 | Ascii,
			ACUnicode = 0x1000 | Unicode,

			// Extended set of arrays    : 0x2000|Complex
			ASAscii = 0x2000 | Ascii,
			ASUnicode = 0x2000 | Unicode,
		}
		
		/// <summary>
		/// A null name buffer of size zero asks the info call for the numeric fields only.
		/// </summary>
		public int ID                   { get { try { GX_PARM_GETVARIANTINFO parm = default(GX_PARM_GETVARIANTINFO); parm.variant = _variant; parm.namebuff.indata = IntPtr.Zero; parm.namebuffsize = 0; parm = (GX_PARM_GETVARIANTINFO)Call(GX_GETVARIANTINFO, parm); return parm.id; } catch (Exceptions.General) { return -1; } }
											set { GX_PARM_UPDATEVARIANTID parm = default(GX_PARM_UPDATEVARIANTID); parm.variant = _variant; parm.id = value; Call(GX_UPDATEVARIANTID, parm); } }

		/// <summary>
		/// The name is read into a 256-slot buffer. The setter sends only the handle and the new
		/// name.
		/// </summary>
		public string Name              { get { try { GX_PARM_GETVARIANTINFO parm = default(GX_PARM_GETVARIANTINFO); parm.variant = _variant; using (SysString str = SysString.Alloc(256)) { parm.namebuff = str; parm.namebuffsize = 256; parm = (GX_PARM_GETVARIANTINFO)Call(GX_GETVARIANTINFO, parm); return str.ToString(); } } catch (Exceptions.General) { return ""; } }
											set { GX_PARM_UPDATEVARIANT parm = default(GX_PARM_UPDATEVARIANT); parm.variant = _variant; using (SysString str = new SysString(value)) { parm.name = str; Call(GX_CHANGEVARIANTNAME, parm); } } }

		/// <summary>
		/// Because a library error reports Null, the List setter can decide from this value whether
		/// to convert the variant before retrying.
		/// </summary>
		public Types Type               { get { try { GX_PARM_GETVARIANTINFO parm = default(GX_PARM_GETVARIANTINFO); parm.variant = _variant; parm.namebuff.indata = IntPtr.Zero; parm.namebuffsize = 0; parm = (GX_PARM_GETVARIANTINFO)Call(GX_GETVARIANTINFO, parm); return (Types)parm.type; } catch (Exceptions.General) { return Types.Null; } }
						
		}

		public int Size                 { get { try { GX_PARM_GETVARIANTINFO parm = default(GX_PARM_GETVARIANTINFO); parm.variant = _variant; parm.namebuff.indata = IntPtr.Zero; parm.namebuffsize = 0; parm = (GX_PARM_GETVARIANTINFO)Call(GX_GETVARIANTINFO, parm); return parm.size; } catch (Exceptions.General) { return 0; } }
						
		}

		/// <summary>
		/// Size and NItems report 0 on a library error, which is why the array readers then return
		/// empty arrays.
		/// </summary>
		public int NItems               { get { try { GX_PARM_GETVARIANTINFO parm = default(GX_PARM_GETVARIANTINFO); parm.variant = _variant; parm.namebuff.indata = IntPtr.Zero; parm.namebuffsize = 0; parm = (GX_PARM_GETVARIANTINFO)Call(GX_GETVARIANTINFO, parm); return parm.nitems; } catch (Exceptions.General) { return 0; } }
						
		}
		
		/// <summary>
		/// Wraps the native copy's handle in a new object and leaves this one unchanged.
		/// </summary>
		public Variant Duplicate()
		{
			GX_PARM_DUPLICATEVARIANT parm = default(GX_PARM_DUPLICATEVARIANT);
			parm.source = this._variant;
			parm = (GX_PARM_DUPLICATEVARIANT)Call(GX_DUPLICATEVARIANT, parm);
			return new Variant(parm.target);
		}

		public Variant(Variant source)
		{
			GX_PARM_DUPLICATEVARIANT parm = default(GX_PARM_DUPLICATEVARIANT);
			parm.source = source._variant;
			parm = (GX_PARM_DUPLICATEVARIANT)Call(GX_DUPLICATEVARIANT, parm);
			this._variant = parm.target;
			// Keeps source alive until the duplicate call has used its handle.
			GC.KeepAlive(source);
		}

		/// <summary>
		/// Takes a further native reference on the same handle and wraps it in a second object.
		/// Both wrappers then share one native variant, and each calls Leave on that handle when
		/// disposed or finalized.
		/// </summary>
		public Variant Ref()
		{
			CallNP(GX_REF, _variant._variant);
            return new Variant(_variant);
		}

		/// <summary>
		/// Adopts the given handle without taking a reference; this wrapper will later call Leave
		/// on it.
		/// </summary>
		internal Variant(gxVARIANT source)
		{
			this._variant = source;
		}

		internal static Variant FromCVar(IntPtr cvar)
		{
			gxVARIANT source;
			source._variant = cvar;
			return new Variant(source);
		}

		internal IntPtr GetCVar()
		{
			return _variant._variant;
		}
	}

	public partial class Variant : IDisposable
	{
		#region ID

		public Variant(int id, NullT nulltype)
		{ 
			Create(id, null); 
		}

		public Variant(string name, NullT nulltype)
		{ 
			Create(0, name);
		}

		/// <summary>
		/// Makes a Null variant with no payload and drops any handle this object held before.
		/// </summary>
		public Variant Create(int id, string name)
		{
			return Create(id, name, Types.Null, 0, IntPtr.Zero, 0);
		}

		/// <summary>
		/// Overwrites the content of the existing handle with type Null and no data, whereas Create
		/// replaces the handle.
		/// </summary>
		public Variant Clear()
		{
			return Update(Types.Null, 0, IntPtr.Zero, 0);
		}

		#endregion

		#region Int

		public Variant(int id, Int32 val)
		{
			Create(id, null, val);
		}

		public Variant(string name, Int32 val)
		{
			Create(0, name, val);
		}

		public Variant Create(int id, string name, Int32 data)
		{
			// Marshal.SizeOf on an Int32 gives 4, so the variant receives one 4-byte Int item.
			IntPtr pData = Marshal.AllocHGlobal(Marshal.SizeOf(data));

			try
			{
				Marshal.WriteInt32(pData, data);
				Create(id, name, Types.Int, Marshal.SizeOf(data), pData, 1);
			}
			finally
			{
				Marshal.FreeHGlobal(pData);
			}

			return this;
		}

		/// <summary>
		/// Hidden from debugger variable windows, so inspecting the object does not run the native
		/// read in the getter.
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		public Int32 gxi32
		{
			get
			{
				return ToInt();
			}
			set
			{
				Update(value);
			}
		}
		
		/// <summary>
		/// Runs ToInt on each use, so every conversion is a native call.
		/// </summary>
		public static implicit operator Int32(Variant var)
		{
			return var.ToInt();
		}
		
		public Int32 ToInt()
		{
			Int32 val;
			IntPtr pData = Marshal.AllocHGlobal(4);

			try
			{
				// Passing 0, 0 makes GetData request one item sized to the 4-byte buffer.
				GetData(Types.Int, pData, 4, 0, 0);
				val = Marshal.ReadInt32(pData);
			}
			finally
			{
				Marshal.FreeHGlobal(pData);
			}

			return val;
		}

		public Variant Update(int data)
		{
			IntPtr pData = Marshal.AllocHGlobal(4);

			try
			{
				Marshal.WriteInt32(pData, data);
				Update(Types.Int, 4, pData, 1);
			}
			finally
			{
				Marshal.FreeHGlobal(pData);
			}

			return this;
		}
		
		#endregion

		#region Long

		public Variant(int id, Int64 val)
		{
			Create(id, null, val);
		}

		public Variant(string name, Int64 val)
		{
			Create(0, name, val);
		}

		/// <summary>
		/// Long and Int share the Int type code and differ only in size: 8 bytes here, against 4
		/// for Int32.
		/// </summary>
		public Variant Create(int id, string name, Int64 data)
		{
			IntPtr pData = Marshal.AllocHGlobal(Marshal.SizeOf(data));

			try
			{
				Marshal.WriteInt64(pData, data);
				Create(id, name, Types.Int, Marshal.SizeOf(data), pData, 1);
			}
			finally
			{
				Marshal.FreeHGlobal(pData);
			}

			return this;
		}

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		public Int64 gxi64
		{
			get
			{
				return ToLong();
			}
			set
			{
				Update(value);
			}
		}

		public static implicit operator Int64(Variant var)
		{
			return var.ToLong();
		}

		public Int64 ToLong()
		{
			Int64 val;
			IntPtr pData = Marshal.AllocHGlobal(8);

			try
			{
				// Requests the Int type in an 8-byte slot, so the value is converted into a 64-bit
				// integer.
				GetData(Types.Int, pData, 8, 0, 0);
				val = Marshal.ReadInt64(pData);
			}
			finally
			{
				Marshal.FreeHGlobal(pData);
			}

			return val;
		}

		public Variant Update(Int64 data)
		{
			IntPtr pData = Marshal.AllocHGlobal(8);

			try
			{
				Marshal.WriteInt64(pData, data);
				Update(Types.Int, 8, pData, 1);
			}
			finally
			{
				Marshal.FreeHGlobal(pData);
			}

			return this;
		}

		#endregion

		#region UInt

		public Variant(int id, UInt32 val)
		{
			Create(id, null, val);
		}

		public Variant(string name, UInt32 val)
		{
			Create(0, name, val);
		}

		public Variant Create(int id, string name, UInt32 data)
		{
			IntPtr pData = Marshal.AllocHGlobal(Marshal.SizeOf(data));

			try
			{
				// The cast keeps the bit pattern, so 4294967295 is written as -1, and ToUInt casts
				// it back to 4294967295.
				Marshal.WriteInt32(pData, (int)data);
				Create(id, name, Types.Uint, Marshal.SizeOf(data), pData, 1);
			}
			finally
			{
				Marshal.FreeHGlobal(pData);
			}

			return this;
		}

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		public UInt32 gxu32
		{
			get
			{
				return ToUInt();
			}
			set
			{
				Update(value);
			}
		}

		public static implicit operator UInt32(Variant var)
		{
			return var.ToUInt();
		}

		public UInt32 ToUInt()
		{
			UInt32 val;
			IntPtr pData = Marshal.AllocHGlobal(4);

			try
			{
				GetData(Types.Uint, pData, 4, 0, 0);
				val = (UInt32)Marshal.ReadInt32(pData);
			}
			finally
			{
				Marshal.FreeHGlobal(pData);
			}

			return val;
		}

		public Variant Update(UInt32 data)
		{
			IntPtr pData = Marshal.AllocHGlobal(4);

			try
			{
				Marshal.WriteInt32(pData, (int)data);
				Update(Types.Uint, 4, pData, 1);
			}
			finally
			{
				Marshal.FreeHGlobal(pData);
			}

			return this;
		}

		#endregion

		#region ULong

		public Variant(int id, UInt64 val)
		{
			Create(id, null, val);
		}

		public Variant(string name, UInt64 val)
		{
			Create(0, name, val);
		}

		public Variant Create(int id, string name, UInt64 data)
		{
			IntPtr pData = Marshal.AllocHGlobal(Marshal.SizeOf(data));

			try
			{
				// The cast keeps all 64 bits, so values above Int64.MaxValue are stored as
				// negative longs, and ToULong casts them back unchanged.
				Marshal.WriteInt64(pData, (long)data);
				Create(id, name, Types.Uint, Marshal.SizeOf(data), pData, 1);
			}
			finally
			{
				Marshal.FreeHGlobal(pData);
			}

			return this;
		}

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		public UInt64 gxu64
		{
			get
			{
				return ToULong();
			}
			set
			{
				Update(value);
			}
		}

		public static implicit operator UInt64(Variant var)
		{
			return var.ToULong();
		}

		public UInt64 ToULong()
		{
			UInt64 val;
			IntPtr pData = Marshal.AllocHGlobal(8);

			try
			{
				GetData(Types.Uint, pData, 8, 0, 0);
				val = (UInt64)Marshal.ReadInt64(pData);
			}
			finally
			{
				Marshal.FreeHGlobal(pData);
			}

			return val;
		}

		public Variant Update(UInt64 data)
		{
			IntPtr pData = Marshal.AllocHGlobal(8);

			try
			{
				Marshal.WriteInt64(pData, (long)data);
				Update(Types.Uint, 8, pData, 1);
			}
			finally
			{
				Marshal.FreeHGlobal(pData);
			}

			return this;
		}
		#endregion

		#region Float

		public Variant(int id, float val)
		{
			Create(id, null, val);
		}

		public Variant(string name, float val)
		{
			Create(0, name, val);
		}

		public Variant Create(int id, string name, float data)
		{
			IntPtr pData = Marshal.AllocHGlobal(Marshal.SizeOf(data));
			// Marshal.Copy works on arrays, so the single float goes through a one-element array.
			float[] _data = {data};

			try
			{
				Marshal.Copy(_data, 0, pData, 1);
				Create(id, name, Types.Float, Marshal.SizeOf(data), pData, 1);
			}
			finally
			{
				Marshal.FreeHGlobal(pData);
			}

			return this;
		}

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		public float gxf32
		{
			get
			{
				return ToFloat();
			}
			set
			{
				Update(value);
			}
		}

		public static implicit operator float(Variant var)
		{
			return var.ToFloat();
		}

		public float ToFloat()
		{
			float[] val = {0.0f};
			IntPtr pData = Marshal.AllocHGlobal(4);

			try
			{
				GetData(Types.Float, pData, 4, 0, 0);
				Marshal.Copy(pData, val, 0, 1);
			}
			finally
			{
				Marshal.FreeHGlobal(pData);
			}

			return val[0];
		}

		public Variant Update(float data)
		{
			float[] _data = {data};
			IntPtr pData = Marshal.AllocHGlobal(4);

			try
			{
				Marshal.Copy(_data, 0, pData, 1);
				Update(Types.Float, 4, pData, 1);
			}
			finally
			{
				Marshal.FreeHGlobal(pData);
			}

			return this;
		}

		#endregion

		#region Double

		public Variant(int id, double val)
		{
			Create(id, null, val);
		}

		public Variant(string name, double val)
		{
			Create(0, name, val);
		}

		public Variant Create(int id, string name, double data)
		{
			IntPtr pData = Marshal.AllocHGlobal(Marshal.SizeOf(data));
			double[] _data = {data};

			try
			{
				Marshal.Copy(_data, 0, pData, 1);
				// Double shares the Float type code with float; only the 8-byte size tells them
				// apart.
				Create(id, name, Types.Float, Marshal.SizeOf(data), pData, 1);
			}
			finally
			{
				Marshal.FreeHGlobal(pData);
			}

			return this;
		}

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		public double gxf64
		{
			get
			{
				return ToDouble();
			}
			set
			{
				Update(value);
			}
		}

		public static implicit operator double(Variant var)
		{
			return var.ToDouble();
		}

		public double ToDouble()
		{
			double[] val = {0.0};
			IntPtr pData = Marshal.AllocHGlobal(8);

			try
			{
				// Requests Float in an 8-byte slot, so the native side returns a double.
				GetData(Types.Float, pData, 8, 0, 0);
				Marshal.Copy(pData, val, 0, 1);
			}
			finally
			{
				Marshal.FreeHGlobal(pData);
			}

			return val[0];
		}
		
		public Variant Update(double data)
		{
			double[] _data = {data};
			IntPtr pData = Marshal.AllocHGlobal(8);

			try
			{
				Marshal.Copy(_data, 0, pData, 1);
				Update(Types.Float, 8, pData, 1);
			}
			finally
			{
				Marshal.FreeHGlobal(pData);
			}

			return this;
		}
		#endregion
	}
}
