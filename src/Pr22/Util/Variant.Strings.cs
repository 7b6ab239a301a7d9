/*
 * Stores strings as Unicode variants and reads any variant back as text.
 */
using System;

using Pr22.Prins;

namespace Pr22.Util
{
	public partial class Variant
	{
		public Variant(int id, string val)
		{
			Create(id, null, val);
		}

		public Variant(string name, string val)
		{
			Create(0, name, val);
		}

		public Variant Create(int id, string name, string data)
		{
			if (data == null)
			{
				data = "";
			}

			using (SysString pData = new SysString(data))
			{
				// The size counts the characters plus one more, so "abc" is stored with size 4 and
				// one item.
				Create(id, name, Types.Unicode, SysString.CharCount(data) + 1, pData, 1);
			}

			return this;
		}

		public string StringUni
		{
			get
			{
				return ToString();
			}
			set
			{
				Update(value);
			}
		}
		
		public static implicit operator string (Variant var)
		{
			return var.ToString();
		}
		
		public string ToStringEx()
		{
			Types type = Type;
			// String variants are read with their own stored size, and any other type is converted
			// into a 64-character buffer.
			int size = (type == Types.Ascii || type == Types.Unicode) ?
					            Size : 64;

			if (size <= 0)
			{
				throw new Exceptions.InvalidParameter("[pr22] (size)");
			}

			using (SysString str = SysString.Alloc(size))
			{
				// The byte length follows the wide-character width: 4 bytes per character on Linux
				// and 2 elsewhere, so 64 characters take 256 or 128 bytes.
				int tsize = SysString.isLinux ? sizeof(UInt32) : sizeof(UInt16);
				GetData(Types.Unicode, str, size*tsize, 0, 0);
				return str.ToString();
			}
		}

		/// <summary>
		/// Turns any library error into an empty string.
		/// </summary>
		public override string ToString()
		{
			try
			{
				return ToStringEx();
			}
			catch (Exceptions.General)
			{
				return "";
			}
		}

		public Variant Update(string data)
		{
			if (data == null)
			{
				data = "";
			}

			using (SysString pData = new SysString(data))
			{
				Update(Types.Unicode, SysString.CharCount(data) + 1, pData, 1);
			}

			return this;
		}
	} // Variant
}
