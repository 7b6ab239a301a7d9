using System.Collections.Generic;
using Pr22.Processing;

namespace Pr22.Task
{
	/// <summary>
	///     Collection of processing tasks for the Imager Engine.
	/// </summary>
	public class EngineTask
	{
		/// <summary>
		/// Entries are kept in call order: a positive code adds a field, a negated code removes
		/// one, and duplicates are allowed.
		/// </summary>
		internal List<int> Fields;

		/// <summary>
		///     Initializes an empty EngineTask.
		/// </summary>
		public EngineTask()
		{
			Fields = new List<int>();
		}

		/// <summary>
		///     Adds a field to process.
		/// </summary>
		/// <param name="group">Group the field belongs to.</param>
		/// <param name="id">Field Code of the wanted field.</param>
		/// <returns>The EngineTask to continue building the task.</returns>
		public EngineTask Add(FieldSource group, FieldId id)
		{
			return Add(new FieldReference(group, id));
		}

		/// <summary>
		///     Adds a field to process.
		/// </summary>
		/// <param name="field">Reference of the wanted field.</param>
		/// <returns>The EngineTask to continue building the task.</returns>
		public EngineTask Add(FieldReference field)
		{
			// Code 0 drops everything added so far, then is itself stored, so the list starts over
			// from that entry.
			if (field.Code == 0)
				Fields.Clear();
			Fields.Add(field.Code);
			return this;
		}

		/// <summary>
		///     Removes a field from processing.
		/// </summary>
		/// <param name="group">Group the field belongs to.</param>
		/// <param name="id">Field Code of the wanted field.</param>
		/// <returns>The EngineTask to continue building the task.</returns>
		public EngineTask Del(FieldSource group, FieldId id)
		{
			return Del(new FieldReference(group, id));
		}

		/// <summary>
		///     Removes a field from processing.
		/// </summary>
		/// <param name="field">Reference of the field to remove.</param>
		/// <returns>The EngineTask to continue building the task.</returns>
		public EngineTask Del(FieldReference field)
		{
			// Code 0 empties the list without storing anything. Other codes are recorded negated
			// rather than removed from the list.
			if (field.Code == 0)
				Fields.Clear();
			else 
				Fields.Add(-field.Code);
			return this;
		}
	}
}
