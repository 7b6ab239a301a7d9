/*
 * Wraps the native calls that create, overwrite, read out and look up the handle in _variant.
 * Create first releases any handle this object holds, then stores the handle the native call
 * returns. Update and GetData work in place on the existing handle. GetItemByPath wraps whatever
 * handle the native side finds under the path in a new object.
 */
using System;

using Pr22.Prins;

namespace Pr22.Util
{
	public partial class Variant
	{
		private Variant Create(int id, string name, Types type, int size,
								IntPtr data, int nitems)
		{
			Leave();

			GX_PARM_UPDATEVARIANT parm = default(GX_PARM_UPDATEVARIANT);
			parm.variant._variant = IntPtr.Zero;
			parm.id = id;
			parm.type = (int)type;
			parm.size = size;
			parm.nitems = nitems;
			parm.data = data;

			using (SysString str = new SysString(name))
			{
				parm.name = str;
				parm = (GX_PARM_UPDATEVARIANT)Call(GX_CREATEVARIANT, parm);
			}

			this._variant = parm.variant;

			return this;
		}

		private Variant Update(Types type, int size,
								IntPtr data, int nitems)
		{
			GX_PARM_UPDATEVARIANT parm = default(GX_PARM_UPDATEVARIANT);
			parm.variant = _variant;
			parm.type = (int)type;
			parm.size = size;
			parm.nitems = nitems;
			parm.data = data;

			Call(GX_UPDATEVARIANT, parm);

			return this;
		}

		private Variant GetData(Types type, IntPtr target, int tgtlen,
								int size, int nitems)
		{
			GX_PARM_CONVERTVARIANT parm = default(GX_PARM_CONVERTVARIANT);
			parm.variant = _variant;
			parm.type = (int)type;
			// A zero size or count falls back to the buffer length and one item, so the scalar
			// readers, which pass 0, 0, ask for one item filling the buffer; ToInt, for example,
			// gets size 4 and nitems 1.
			parm.size = (size!=0) ? size : tgtlen;
			parm.nitems = (nitems!=0) ? nitems : 1;
			parm.target = target;
			parm.tgtlen = tgtlen;

			Call(GX_CONVERTVARIANT, parm);

			return this;
		}

		public Variant GetItemByPath(string path)
		{
			GX_PARM_GETVARIANTBYPATH parm = default(GX_PARM_GETVARIANTBYPATH);
			parm.root = _variant;

			using (SysString str = new SysString(path))
			{
				parm.path = str;
				parm = (GX_PARM_GETVARIANTBYPATH)Call(GX_GETVARIANTBYPATH, parm);
			}

			return new Variant(parm.item);
		}
	} // Variant
}
