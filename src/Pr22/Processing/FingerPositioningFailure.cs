using System;

namespace Pr22.Processing
{
	/// <summary>
	/// This class represents a mask of bits of the finger positioning failure status. The class provides an additional utility function to convert the value to a readable string.
	/// </summary>
	public class FingerPositioningFailure
	{
		int mask;
		/// <summary>
		/// The value is stored unchecked, so any bits outside the eight known ones are kept but
		/// ignored.
		/// </summary>
		internal FingerPositioningFailure(int val){mask = val;}
		/// <summary>
		/// Test whether the positioning failure contains <c>offscreen_left</c>.
		/// </summary>
		/// <returns>Returns <c>true</c> if offscreen_left is contained, <c>false</c> otherwise.</returns>
		public bool OffscreenLeft()	{return ((1 & mask) != 0);}
		/// <summary>
		/// Test whether the positioning failure contains <c>offscreen_right</c>.
		/// </summary>
		/// <returns>Returns <c>true</c> if offscreen_right is contained, <c>false</c> otherwise.</returns>
		public bool OffscreenRight(){return ((2 & mask) != 0);}
		/// <summary>
		/// Test whether the positioning failure contains <c>offscreen_top</c>.
		/// </summary>
		/// <returns>Returns <c>true</c> if offscreen_top is contained, <c>false</c> otherwise.</returns>
		public bool OffscreenTop()	{return ((4 & mask) != 0);}
		/// <summary>
		/// Test whether the positioning failure contains <c>offscreen_bottom</c>.
		/// </summary>
		/// <returns>Returns <c>true</c> if offscreen_bottom is contained, <c>false</c> otherwise.</returns>
		public bool OffscreenBottom(){return ((8 & mask) != 0);}
		/// <summary>
		/// Test whether the positioning failure contains <c>has_missing</c>.
		/// </summary>
		/// <returns>Returns <c>true</c> if has_missing is contained, <c>false</c> otherwise.</returns>
		public bool IsMissing()		{return ((16 & mask) != 0);}
		/// <summary>
		/// Test whether the positioning failure contains <c>has_extra</c>.
		/// </summary>
		/// <returns>Returns <c>true</c> if has_extra is contained, <c>false</c> otherwise.</returns>
		public bool HasExtra()		{return ((32 & mask) != 0);}
		/// <summary>
		/// Test whether the positioning failure contains <c>hands_swapped</c>.
		/// </summary>
		/// <returns>Returns <c>true</c> if hands_swapped is contained, <c>false</c> otherwise.</returns>
		public bool AreHandsSwapped(){return ((64 & mask) != 0);}
		/// <summary>
		/// Test whether the positioning failure contains <c>upright</c>.
		/// </summary>
		/// <returns>Returns <c>true</c> if upright is contained, <c>false</c> otherwise.</returns>
		public bool IsUpright()		{return ((128 & mask) != 0);}
		
		/// <summary>
		/// Returns a comma separated list of constant names for bits that are present.
		/// </summary>
		/// <returns>String representation of this value.</returns>
		public override string ToString()
		{
			string rv = "";
			// Entry i names bit 1 << i and must stay in the same order as the test methods above.
			// Bits 0 to 7 are offscreen left, right, top and bottom, then missing, extra, hands
			// swapped and upright.
			string[] Flags = new string[]{",left",",right",",top",",bottom",",missing",",extra",",hands",",upright"};
			for (int i = 0; i < Flags.Length; i++) {
				// Bits above bit 7 have no name and never show up in the text.
				if ((mask & (1 << i)) != 0) rv += Flags[i];
			}
			// Every entry starts with a comma, so dropping the first character leaves a plain
			// comma separated list. For mask 17 (bits 0 and 4) the loop builds ",left,missing" and
			// this returns "left,missing". If no known bit is set, the result is an empty string.
			if (rv.Length != 0) return rv.Substring(1); else return "";
		}
	}
}
