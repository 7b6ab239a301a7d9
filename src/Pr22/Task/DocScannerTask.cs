using System.Collections.Generic;
using Pr22.Imaging;

namespace Pr22.Task
{
	/// <summary>
	///     Task to read documents.
	/// </summary>
	public class DocScannerTask
	{
		internal List<int> Lights;
		/// <summary>
		///     Index of window.
		/// </summary>
		public int ObjectWindow;

		/// <summary>
		///     Initializes an empty DocScannerTask.
		/// </summary>
		public DocScannerTask()
		{
			Lights = new List<int>();
			ObjectWindow = 0;
		}

		/// <summary>
		///     Adds a light to use when capturing.
		/// </summary>
		/// <param name="light">The light to add.</param>
		/// <returns>The DocScannerTask to continue building the task.</returns>
		public DocScannerTask Add(Light light)
		{
			if (light == Light.All)
				Lights.Clear();
			Lights.Add((int)light);
			return this;
		}

		/// <summary>
		///     Removes a light from the list of lights to use.
		/// </summary>
		/// <param name="light">The light to remove.</param>
		/// <returns>The DocScannerTask to continue building the task.</returns>
		public DocScannerTask Del(Light light)
		{
			if (light == Light.All)
				Lights.Clear();
			else 
				Lights.Add(-(int)light);
			return this;
		}
	}
}
