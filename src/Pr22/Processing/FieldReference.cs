using Pr22.ECardHandling;
using Pr22.Exceptions;

namespace Pr22.Processing
{
	/// <summary>
	///     Unique for each field.
	/// </summary>
	public struct FieldReference
	{
		/// <summary>
		///     Nummeric field code.
		/// </summary>
		/// <remarks>
		///		Consists of Source and Id. Source defines if eCard or device.
		/// </remarks>
		public int Code;

		/// <summary>
		///     Index of the field.
		/// </summary>
		public int Index;
		
		/// <summary>
		///     Initializes a Reference.
		/// </summary>
		/// <param name="source">Source of the field.</param>
		/// <param name="id">Field Code.</param>
		public FieldReference(FieldSource source, FieldId id)
		{
			Index = 0;
			// Codes 4194804 to 4194903 hold 100 slots: data groups 0 to 49 (see the File
			// conversion), then auth processes at 50 to 99. Ids in that range are already full
			// codes.
			if (source == FieldSource.ECard)
			{
				switch (id)
				{
					case FieldId.Face:
						Code = 4325376;
						return;
					case FieldId.Fingerprint:
						Code = 4390912;
						return;
					case FieldId.Iris:
						Code = 4456448;
						return;
					case FieldId.Signature:
						Code = 4521984;
						return;
					case FieldId.CompositeMrz:
						Code = 4259840;
						return;
				}
				if ((int) id >= 4194804 && (int) id < 4194904)
				{
					Code = (int) id;
					return;
				}
			}
			// The listed ids carry their full code. Other ids are added to the source value; for
			// example, source 3000 with id 17 gives code 3017.
			switch (id)
			{
				case FieldId.DullCheck:
				case FieldId.CompositeVizAuth:
				case FieldId.SecurityFibres:
				case FieldId.B900:
					Code = (int) id;
					break;
				default:
					Code = (int) source + (int) id;
					break;
			}
		}

		/// <summary>
		///     Field source.
		/// </summary>
		public FieldSource Source
		{
			get
			{
				// Every code at or above the ECard value is an eCard field. Below that, the source
				// is the code rounded down to thousands.
				if (Code >= (int)FieldSource.ECard)
					return FieldSource.ECard;
				else
					return (FieldSource) ((Code/1000)*1000);
			}
		}

		/// <summary>
		///     Field code.
		/// </summary>
		public FieldId Id
		{
			get
			{
				if (Code > (int)FieldSource.ECard)
				{
					switch (Code)
					{
						case 4325376:
							return FieldId.Face;
						case 4390912:
							return FieldId.Fingerprint;
						case 4456448:
							return FieldId.Iris;
						case 4521984:
							return FieldId.Signature;
						case 4259840:
							return FieldId.CompositeMrz;
					}
					if (Code >= 4194804 && Code < 4194904)
						return (FieldId) Code;
				}
				switch (Code)
				{
					case (int)FieldId.DullCheck:
						return FieldId.DullCheck;
					case (int)FieldId.CompositeVizAuth:
						return FieldId.CompositeVizAuth;
					case (int)FieldId.SecurityFibres:
						return FieldId.SecurityFibres;
					case (int)FieldId.B900:
						return FieldId.B900;
					default:
						// For non-eCard codes, the id is the remainder below 1000, so 3017 gives
						// 17.
						return (FieldId)((Code - (int)Source) % 1000);
				}
			}
		}

		/// <summary>
		/// Returns a string representation for the field reference.
		/// </summary>
		/// <returns>The string representation.</returns>
		public override string ToString()
		{
			return ToString("");
		}

		/// <summary>
		/// Returns a string representation for the field, with placeholder(s) between source and iD for proper concatenation.
		/// </summary>
		/// <param name="insert">The character(s) to put between source and name.</param>
		/// <returns>The string representation.</returns>
		public string ToString(string insert)
		{
			// Index 0 is omitted; index 2 prints as "(2)".
			var indexString = (Index > 0) ? "(" + Index + ")" : "";
			string idStr = Id.ToString();
			// Undefined ids are named by their hundreds: 512 becomes "Authenticity12" and 7
			// becomes "Composite7".
			if (!(System.Enum.IsDefined(typeof(FieldId), Id)))
			{
				if (((int)Id) / 100 == 5)
				{
					idStr = "Authenticity" + (((int)Id) - 500);
				}
				if (((int)Id) / 100 == 0)
				{
					idStr = "Composite" + ((int)Id);
				}
			}
			// An undefined source is printed in thousands, so 3000 prints as "3".
			string sourceStr = (System.Enum.IsDefined(typeof(FieldSource), Source)) ? Source.ToString() : ((int)Source / 1000).ToString();
			return sourceStr + insert + idStr  + indexString;
		}

		/// <summary>
		/// Converts the file to FieldReference.
		/// </summary>
		/// <param name="f">The file to convert</param>
		/// <returns>The field reference.</returns>
		public static explicit operator FieldReference(File f)
		{
			int dgid = f.Id;
			// Only data groups 0 to 49 have a code. Group 3 maps to 4194807.
			if (dgid < 0 || dgid>=50) throw new DataOutOfRange("[pr22] No data group!");
			return new FieldReference(FieldSource.ECard, (FieldId)(4194804 + dgid));
		}

		/// <summary>
		/// Converts the field to File (data group file).
		/// </summary>
		/// <param name="r">The reference of the field to convert.</param>
		/// <returns>The file.</returns>
		public static explicit operator File(FieldReference r)
		{
			// Inverse of the File conversion; only codes 4194804 to 4194853 are accepted.
			int dgid = r.Code - 4194804;
			if (dgid < 0 || dgid>=50) throw new DataOutOfRange("[pr22] No file!");
			return File.DG(dgid);
		}
		
		/// <summary>
		/// Converts the AuthProcess to FieldReference.
		/// </summary>
		/// <param name="p">The AuthProcess to convert.</param>
		/// <returns>The field reference.</returns>
		public static explicit operator FieldReference(AuthProcess p)
		{
			// Auth processes follow the 50 data-group slots; process 3 maps to 4194857.
			return new FieldReference(FieldSource.ECard, (FieldId)(4194804 + 50 + (int)p));
		}
		
		/// <summary>
		/// Converts the field to AuthProcess.
		/// </summary>
		/// <param name="r">The reference of the field to convert.</param>
		/// <returns>The auth process.</returns>
		public static explicit operator AuthProcess(FieldReference r)
		{
			int dgid = r.Code - 4194804 - 50;
			if (dgid < 0 || dgid>=50) throw new DataOutOfRange("[pr22] No auth!");
			return (AuthProcess)dgid;
		}
	}
}
