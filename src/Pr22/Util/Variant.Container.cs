/*
 * Treats a variant as a tree container whose children are found by index, by ID or by name, with
 * an occurrence index for repeated keys. The member methods look a child up. Only when the first
 * match (ix 0) is missing do they create a Null child with that ID or name, append it and return
 * it. A missing later occurrence still throws.
 */
using System;

using Pr22.Exceptions;
using Pr22.Prins;

namespace Pr22.Util
{
	public partial class Variant
	{
		public Variant member(Int32 id)
		{
			return member(id, 0);
		}

		public Variant member(Int32 id, int ix)
		{
			try
			{
				return GetChild(id, ix);
			}
			catch (EntryNotFound) when (ix == 0)
			{ }

			Variant var = new Variant();
			var.Create(id, null);
			// The new child is appended here, and the wrapper created above is returned for the
			// caller to fill.
			AddChild(var);

			return var;
		}

		public Variant member(string name)
		{
			return member(name, 0);
		}

		public Variant member(string name, int ix)
		{
			try
			{
				return GetChild(name, ix);
			}
			catch (EntryNotFound) when (ix == 0)
			{ }

			Variant var = new Variant();
			var.Create(0, name);
			AddChild(var);

			return var;
		}

		/// <summary>
		/// Like the other info properties, this reports 0 on a library error.
		/// </summary>
		public int NChildren            { get { try { GX_PARM_GETVARIANTINFO parm = default(GX_PARM_GETVARIANTINFO); parm.variant = _variant; parm.namebuff.indata = IntPtr.Zero; parm.namebuffsize = 0; parm = (GX_PARM_GETVARIANTINFO)Call(GX_GETVARIANTINFO, parm); return parm.nchildren; } catch (Exceptions.General) { return 0; } }
						
		}

		public Variant AddChild(Variant item)
		{
			return AddChild(item, VariantPos.Last);
		}

		public Variant AddChild(Variant item, VariantPos position)
		{
			GX_PARM_VARIANTITEM parm = default(GX_PARM_VARIANTITEM);
			parm.parent = _variant;
			parm.flags = position.flags;
			parm.id = position.id;
			parm.ix = position.ix;
			parm.item = item._variant;

			using (SysString name = new SysString(position.name))
			{
				parm.name = name;
				Call(GX_ADDTREEITEM, parm);
			}

			// Keeps item alive until the native call has read its handle.
			GC.KeepAlive(item);

			return this;
		}

		public Variant GetChildByIndex(int ix)
		{
			return GetChild(VariantPos.ByIndex(ix));
		}

		public Variant GetChild(int id, int ix)
		{
			return GetChild(VariantPos.ById(id, ix));
		}

		public Variant GetChild(string name, int ix)
		{
			return GetChild(VariantPos.ByName(name, ix));
		}

		public Variant GetChild(VariantPos position)
		{
			GX_PARM_VARIANTITEM parm = default(GX_PARM_VARIANTITEM);
			parm.parent = _variant;
			parm.flags = position.flags;
			parm.id = position.id;
			parm.ix = position.ix;

			using (SysString name = new SysString(position.name))
			{
				parm.name = name;
				parm = (GX_PARM_VARIANTITEM)Call(GX_GETTREEITEM, parm);
			}

			return new Variant(parm.item);
		}
	}
}
