/*
 * Computes the standard CRC-32 checksum of a stream and can copy the bytes to a second stream as
 * they are read. The constructor builds a 256-entry lookup table that GetCrc32AndCopy uses for
 * each byte.
 */
using System;
using System.IO;

namespace DomainModel.Core.Common.Utility.Zip
{
	public class CRC32
	{
		private const int BUFFER_SIZE = 8192;
		private uint[] crc32Table;

		private int _TotalBytesRead;
		public int TotalBytesRead
		{
			get { return _TotalBytesRead; }
		}

		/// <summary>
		/// Calculates the CRC32 from an input stream.
		/// </summary>
		public UInt32 GetCrc32(Stream input)
		{
			return GetCrc32AndCopy(input, null);
		}

		public UInt32 GetCrc32AndCopy(Stream input, Stream output)
		{			
			UInt32 crc32Result;
			crc32Result = 0xFFFFFFFF;
			byte[] buffer = new byte[BUFFER_SIZE];
			int readSize = BUFFER_SIZE;

			// The count is reset on each call, so TotalBytesRead reports only the most recent
			// stream.
			_TotalBytesRead= 0;
			int count = input.Read(buffer, 0, readSize);
			if (output != null) output.Write(buffer,0, count);
			_TotalBytesRead += count;
			while (count > 0)
			{
				for (int i = 0; i < count; i++)
				{
					// Looks up the table by the input byte XOR the low byte of the running value,
					// then XORs the result with the running value shifted right by 8.
					crc32Result = ((crc32Result) >> 8) ^ crc32Table[(buffer[i]) ^ ((crc32Result) & 0x000000FF)];
				}
				count = input.Read(buffer, 0, readSize);
				if (output != null) output.Write(buffer,0,count);
				_TotalBytesRead += count;
			}
	
			// Starting from 0xFFFFFFFF and complementing at the end are both part of the CRC-32
			// definition.
			return ~crc32Result;
		}

		public CRC32()
		{
			// 0xEDB88320 is the CRC-32 polynomial in bit-reversed form. Each table entry is its
			// index shifted right eight times, XORing in the polynomial whenever a 1 bit is
			// shifted out.
			uint dwPolynomial = 0xEDB88320;
			UInt32 i, j;

			crc32Table = new UInt32[256];

			UInt32 dwCrc;
			for (i = 0; i < 256; i++)
			{
				dwCrc = i;
				for (j = 8; j > 0; j--)
				{
					if ((dwCrc & 1) == 1)
					{
						dwCrc = (dwCrc >> 1) ^ dwPolynomial;
					}
					else
					{
						dwCrc >>= 1;
					}
				}
				crc32Table[i] = dwCrc;
			}
		}
	}
}
