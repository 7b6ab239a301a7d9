/*
 * Lets a variant act as an ordered list of other variants. The List getter hands out an empty
 * ListPropT holder, + fills its item slot, and assigning the holder back to List appends that
 * item, so v.List += item appends to v. Items are added and read by position through the native
 * list commands. A read returns a new wrapper around the item handle.
 */
using System;

using Pr22.Exceptions;
using Pr22.Prins;

namespace Pr22.Util
{
	public partial class Variant
	{
		public enum ListT
		{
			List = 0
		}

		/// <summary>
		/// The listtype argument only selects this overload; its value is not read.
		/// </summary>
		public Variant(int id, ListT listtype)
		{ 
			CreateList(id, null); 
		}

		public Variant(string name, ListT listtype)
		{ 
			CreateList(0, name); 
		}

		public class ListPropT
		{
			internal ListPropT(Variant List, Variant Item)
			{
				list = List;
				item = Item;
			}

			internal Variant list;
			internal Variant item;
		}

		public static ListPropT operator + (ListPropT List, Variant Item)
		{
			// A holder that already carries an item refuses a second one, so each assignment
			// appends exactly one item.
			if (List.item != null)
			{
				throw new InvalidParameter("[pr22] Multiple addition is denied!");
			}
			return new ListPropT(List.list, Item);
		}

		public ListPropT List          { get  { return new ListPropT(this, null); }
										 set  { if (value.list == null || value.item == null)
													throw new InvalidParameter("[pr22] Null reference!");

												if (!object.ReferenceEquals(value.list, this))
													throw new InvalidParameter("[pr22] Use for appending only!");

												// If the native side rejects the append while this
												// variant still reports type Null, the variant is
												// turned into a list and the append is retried. This
												// lets a freshly created Null variant be filled with
												// +=.
												try
												{
													AddListItem(value.item);
												}
												catch (InvalidParameter) when (Type == Types.Null)
												{
													ChangeToList();
													AddListItem(value.item);
												}
											   } }

		public Variant this[int ix]    { get  { return GetListItem(ix); } }


		public Variant CreateList(int id, string name)
		{
			return Create(id, name, Types.List, 0, IntPtr.Zero, 0);
		}

		public Variant ChangeToList()
		{
			return Update(Types.List, 0, IntPtr.Zero, 0);
		}

		public Variant AddListItem(Variant item)
		{
			return AddListItem(item, VariantPos.Last);
		}

		public Variant AddListItem(Variant item, VariantPos position)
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
				Call(GX_ADDLISTITEM, parm);
			}

			// Keeps item from being finalized, and its handle released, until the native call that
			// reads that handle has returned.
			GC.KeepAlive(item);

			return this;
		}

		public Variant GetListItem(int ix)
		{
			return GetListItem(VariantPos.ByIndex(ix));
		}

		public Variant GetListItem(VariantPos position)
		{
			GX_PARM_VARIANTITEM parm = default(GX_PARM_VARIANTITEM);
			parm.parent = _variant;
			parm.flags = position.flags;
			parm.id = position.id;
			parm.ix = position.ix;

			using (SysString name = new SysString(position.name))
			{
				parm.name = name;
				parm = (GX_PARM_VARIANTITEM)Call(GX_GETLISTITEM, parm);
			}

			return new Variant(parm.item);
		}
	}
}
