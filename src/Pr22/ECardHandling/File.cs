using System;
using Pr22.Exceptions;
using Pr22.Prins;

namespace Pr22.ECardHandling
{
	/// <summary>
	///     Access to eCard data objects.
	/// </summary>
	public struct File
	{
		/// <summary>
		///     Numeric FileId.
		/// </summary>
		public int Id;

		/// <summary>
		///     Initializes a file.
		/// </summary>
		/// <param name="FileIndex">FileIndex number.</param>
		public File(int FileIndex)
		{
			Id = FileIndex;
		}

		/// <summary>
		///     Creates a new file Id based on the base types.
		/// </summary>
		/// <param name="fid">The file id.</param>
		public static implicit operator File(FileId fid)
		{
			return new File(fid);
		}

		/// <summary>
		///     Creates a new file Id based on the base types.
		/// </summary>
		/// <param name="fileId">The file id.</param>
		public File(FileId fileId)
		{
			Id = (int)fileId;
		}

		/// <summary>
		///     Makes a file from a DataGroup number.
		/// </summary>
		/// <param name="dgid">DataGroup number.</param>
		/// <returns>The file.</returns>
		public static File DG(int dgid)
		{
			return new File(dgid);
		}
		
		/// <summary>
		///     Makes a file from a block and its size.
		/// </summary>
		/// <param name="block">Block number.</param>
		/// <param name="memsize">Size of Block.</param>
		/// <returns>The file.</returns>
		public static File Block(int block, int memsize)
		{
			// Sizes outside 0..255 become 0, so they cannot spill out of bits 16..23 into the kind
			// bits.
			if (memsize < 0 || memsize >= 0x100)
				memsize = 0;
			// Block(5, 16) gives 0x20000000 + 0x100000 + 5 = 0x20100005.
			return new File(0x20000000 + (memsize << 16) + block);
		}

		/// <summary>
		///     Makes a file from a block.
		/// </summary>
		/// <param name="block">Block number.</param>
		/// <returns>The file.</returns>
		public static File Block(int block)
		{
			return Block(block, 0);
		}

		/// <summary>
		///     Makes a file from an address.
		/// </summary>
		/// <param name="addr">Address.</param>
		/// <param name="memsize">Length.</param>
		/// <returns>The file.</returns>
		public static File MemAddress(int addr, int memsize)
		{
			if (memsize < 0 || memsize >= 0x100)
				memsize = 0;
			return new File(0x40000000 + (memsize << 16) + addr);
		}

		/// <summary>
		///     Makes a file from an address.
		/// </summary>
		/// <param name="addr">Address.</param>
		/// <returns>The file.</returns>
		public static File MemAddress(int addr)
		{
			return MemAddress(addr, 0);
		}

		/// <summary>
		///     Makes a file from a sector and its size.
		/// </summary>
		/// <param name="sector">Sector number.</param>
		/// <param name="memsize">Length.</param>
		/// <returns>The file.</returns>
		public static File Sector(int sector, int memsize)
		{
			if (memsize < 0 || memsize >= 0x100)
				memsize = 0;
			return new File(0x60000000 + (memsize << 16) + sector);
		}

		/// <summary>
		///     Makes a file from a sector.
		/// </summary>
		/// <param name="sector">Sector number.</param>
		/// <returns>The file.</returns>
		public static File Sector(int sector)
		{
			return Sector(sector, 0);
		}

		/// <summary>
		///     Returns a string representation of the file.
		/// </summary>
		/// <returns>
		///     The string representing the file.
		/// </returns>
		public override string ToString()
		{
			// Defined FileId values print by name first, so a packed Id equal to one of them
			// prints as that name.
			if (Enum.IsDefined(typeof(FileId), Id))
				return Enum.GetName(typeof(FileId), Id);
			else
			{
				var prefix = new[] {"DG", "Block", "Address", "Sector"};
				// For a negative Id the shift stays negative, and the clamp below then labels it
				// DG.
				var fileType = Id >> 29;
				// The size field is not shown. 0x20100005 prints as "Block5".
				return prefix[(fileType < 0 || fileType > 3) ? 0 : fileType] + (Id & 0xFFFF);
			}
		}
	}
}
