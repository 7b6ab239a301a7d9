using System.Collections.Generic;
using Pr22.ECardHandling;

namespace Pr22.Task
{
	/// <summary>
	///     Collection of eCard data acquisition tasks.
	/// </summary>
	public class ECardTask
	{
		AuthLevel _SecurityLevel;
		internal List<int> Files;

		/// <summary>
		///     Initializes an empty eCardTask.
		/// </summary>
		public ECardTask()
		{
			Files = new List<int>();
		}

		/// <summary>
		///     Adds a file to read from eCard.
		/// </summary>
		/// <param name="file">Reference of the file.</param>
		/// <returns>The ECardTask to continue building the task.</returns>
		public ECardTask Add(File file)
		{
			// FileId.All drops the earlier entries, so the list holds only the All entry.
			if (file.Id == (int)FileId.All)
				Files.Clear();
			Files.Add(file.Id);
			return this;
		}

		/// <summary>
		///     Adds the files to read from eCard.
		/// </summary>
		/// <param name="files">References of the files.</param>
		/// <returns>The ECardTask to continue building the task.</returns>
		public ECardTask Add(File[] files)
		{
			for (int i = 0; i < files.Length; i++)
				Add(files[i]);
			return this;
		}

		/// <summary>
		///     Removes a file from the reading list.
		/// </summary>
		/// <param name="file">Reference of the file to remove.</param>
		/// <returns>The ECardTask to continue building the task.</returns>
		public ECardTask Del(File file)
		{
			// Removing All empties the list instead of adding a removal entry.
			if (file.Id == (int)FileId.All)
				Files.Clear();
			else 
				Files.Add(-file.Id | int.MinValue);
			return this;
		}

		/// <summary>
		///     Which authentication to perform.
		/// </summary>
		public AuthLevel AuthLevel
		{
			get { return _SecurityLevel; }
			set { _SecurityLevel = value; }
		}
	}
}
