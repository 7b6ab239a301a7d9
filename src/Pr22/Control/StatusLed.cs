using Pr22.Prins;

namespace Pr22.Control
{
	/// <summary>
	///     A status LED of the device.
	/// </summary>
	public class StatusLed
	{
		/// <summary>
		///     Colours of the status LEDs.
		/// </summary>
		public enum Color
		{
			/// <summary>No light.</summary>
			Off,
			/// <summary>Red.</summary>
			Red,
			/// <summary>Green.</summary>
			Green,
			/// <summary>Yellow.</summary>
			Yellow,
			/// <summary>Blue.</summary>
			Blue,
			/// <summary>White.</summary>
			White
		}

		readonly gxModule ApiHandle;
		internal readonly Color color;
		internal readonly int ledMask;

		/// <summary>
		/// Handle, colour and mask are fixed when the object is built, and only code in this
		/// assembly can build one.
		/// </summary>
		internal StatusLed(gxModule handle, Color color, int ledMask)
		{
			ApiHandle = handle;
			this.color = color;
			this.ledMask = ledMask;
		}
	}
}
