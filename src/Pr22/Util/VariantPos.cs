/*
 * Describes where to find an item inside a Variant, as a flag mode plus an index, id or name. The
 * factory methods each set one mode. The ById and ByName overloads without an index pass 0. Append
 * adds a flag to an existing position.
 */
namespace Pr22.Util
{
	public class VariantPos
	{
		private enum vpFlags
		{
			ByIndex = 0x0002,
			ById = 0x0001,
			ByIndexAndId = ByIndex | ById,
			ByOrderAndId = 0x0004,
			ByName = 0x0008,
			ByIndexAndName = ByIndex | ByName,
			ByOrderAndName = 0x0020,
			Append = 0x0100,
			Last = 0x0200
		}

		internal int flags;
		internal int ix;
		internal int id;
		internal string name;

		private VariantPos()
		{
			flags = 0;
			ix = 0;
			id = 0;
			name = null;
		}

		private VariantPos(int _flags, int _ix, int _id, string _name)
		{
			flags = _flags;
			ix = _ix;
			id = _id;
			name = _name;
		}

		public static VariantPos ByIndex(int ix)
		{
			return new VariantPos((int)vpFlags.ByIndex, ix, 0, null);
		}

		public static VariantPos ById(int id)
		{
			return ById(id, 0);
		}

		public static VariantPos ById(int id, int ix)
		{
			// Both id overloads store the ByOrderAndId mode, with ix kept next to the id.
			return new VariantPos((int)vpFlags.ByOrderAndId, ix, id, null);
		}

		public static VariantPos ByName(string name)
		{
			return ByName(name, 0);
		}

		public static VariantPos ByName(string name, int ix)
		{
			return new VariantPos((int)vpFlags.ByOrderAndName, ix, 0, name);
		}

		public static VariantPos Last
		{
			get
			{
				return new VariantPos((int)vpFlags.Last, 0, 0, null);
			}
		}

		public VariantPos Append
		{
			get
			{
				// This changes and returns the same instance instead of a copy, so every holder of
				// it sees the added flag.
				flags |= (int)vpFlags.Append;
				return this;
			}
		}
	}
}
