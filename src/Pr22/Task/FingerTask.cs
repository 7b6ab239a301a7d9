using Pr22.Imaging;
using Pr22.Processing;

namespace Pr22.Task
{
	/// <summary>
	///     Task to capture fingerprints.
	/// </summary>
	public class FingerTask
	{
		internal int task;
		internal int[] fingers;
		int quality;
		int timeout;

		/// <summary>
		///     Initializes a task of a capture process with no finger to capture.
		/// </summary>
		/// <param name="process">The capture process.</param>
		public FingerTask(Progress process)
		{
			task = (int)process;
			fingers = new int[11];
		}

		/// <summary>
		///     Sets the condition of a finger; a finger to capture is Available.
		/// </summary>
		/// <param name="position">The finger.</param>
		/// <param name="condition">Its condition.</param>
		/// <returns>The FingerTask to continue building the task.</returns>
		public FingerTask Add(FingerPosition position, FingerCondition condition)
		{
			fingers[(int)position] = (int)condition;
			return this;
		}

		/// <summary>
		///     Sets the minimal quality of the captured images.
		/// </summary>
		/// <param name="value">The quality.</param>
		/// <returns>The FingerTask to continue building the task.</returns>
		public FingerTask SetQuality(int value)
		{
			quality = value;
			return this;
		}

		/// <summary>
		///     Sets how long the capture may take.
		/// </summary>
		/// <param name="milliseconds">The timeout.</param>
		/// <returns>The FingerTask to continue building the task.</returns>
		public FingerTask SetTimeout(int milliseconds)
		{
			timeout = milliseconds;
			return this;
		}

		/// <summary>
		///     The minimal quality of the captured images.
		/// </summary>
		public int GetQuality()
		{
			return quality;
		}

		/// <summary>
		///     How long the capture may take, in milliseconds.
		/// </summary>
		public int GetTimeout()
		{
			return timeout;
		}
	}
}
