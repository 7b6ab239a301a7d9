namespace Pr22.Control
{
	/// <summary>
	/// This class contains procedural features to control device's power.
	/// </summary>
	public class PowerControl
	{
        /// <summary>
        /// Created only inside the assembly with its owner's API handle, so both commands go to
        /// whatever device that handle has in use.
        /// </summary>
        private Prins.gxModule ApiHandle;

        internal PowerControl(Prins.gxModule handle)
        {
            ApiHandle = handle;
        }
		
		/// <summary>
		/// Sends a powered device to suspend.
		/// 
		/// This method is useful if some features of the device like switching on/off the lights of in shall no longer be used.
		/// 
		/// However, the device can easily be waked up again by calling <c>WakeUp()</c> or by a scan, that makes the API wakeup the device.
		/// </summary>
		public void Suspend()
		{
			// The command takes no parameter block, so null is passed.
			ApiHandle.Call((int)Prins.CommonCallCodes.Suspend, null);
		}
        /// <summary>
        /// Wakes the device out of suspend.
        /// 
        /// Normally a device in suspend is waked up by the API when the first command reaches the device. This method allows to wake up the device without sending any other command.
        /// </summary>
		public void WakeUp()
		{
			ApiHandle.Call((int)Prins.CommonCallCodes.WakeUp, null);
		}
	}
}
