/*
 * Defines the native command codes and the two dispatch helpers that the native calls in this
 * class go through.
 */
using System;

using Pr22.Prins;

namespace Pr22.Util
{
	public partial class Variant
	{
		private const int GX_REF = 0x10040000;
		private const int GXI_VARIANT_LEAVE = 0x10040001;
		private const int GX_DUPLICATEVARIANT = 0x10040004;
		private const int GX_CONVERTVARIANT = 0x10040008;
		private const int GX_GETVARIANTBYPATH = 0x10040018;
		private const int GX_UPDATEVARIANTID = 0x1004001D;
		private const int GX_CREATEVARIANT = 0x1004001E;
		private const int GX_UPDATEVARIANT = 0x10040020;
		private const int GX_CHANGEVARIANTNAME = 0x10040021;
		private const int GX_GETVARIANTINFO = 0x10040022;
		private const int GX_GETLISTITEM = 0x10040023;
		private const int GX_ADDLISTITEM = 0x10040026;
		private const int GX_GETTREEITEM = 0x10040027;
		private const int GX_ADDTREEITEM = 0x1004002A;

		private object Call(int cmd, object str)
		{
			str = GX_CALL.CallDirect(cmd, str);
			// Keeps this wrapper, and so its finalizer's Leave, from running until the native call
			// that uses its handle has returned.
			GC.KeepAlive(this);
			return str;
		}

		private object CallNP(int cmd, IntPtr str)
		{
			GX_CALL call = new GX_CALL();
			call.CallNP(default(gxHANDLE), cmd, str);
			GC.KeepAlive(this);
			// Returns the pointer it was given, not a result from the call.
			return str;
		}
	}
}
