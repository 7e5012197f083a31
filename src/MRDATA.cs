/*
 * Frames one record as bytes behind a 12-byte intro and reads such bytes back. The intro is an
 * Int32 total length (intro plus payload) followed by four Int16 words, the second of which marks
 * the payload as Int16 values or text. A reader first passes the intro to InterpretIntro to learn
 * the payload size and kind, then passes only the payload bytes to RawDataBinaryIn or
 * RawDataUnicodeIn.
 */
using System;
using System.IO;

namespace VeldaTro.Britenix.Portable.Library
	{
	public class MRDATA
		{
		public const int BytesForMRDATAIntro = 12;

		public static byte[] RawDataOut(Int16[] BinaryRecord)
			{
			byte[] bytes = null;
			BinaryWriter bw = null;
			try
				{
				// Total length counts the intro plus two bytes per value. For example, 5 values
				// give 12 + 10 = 22.
				int NumBytes = BytesForMRDATAIntro + (BinaryRecord.Length * 2);

				// Capacity is only an initial size, and ToArray returns just the bytes written.
				MemoryStream fs = new MemoryStream(NumBytes + 1);
				bw = new BinaryWriter(fs);

				bw.Write(NumBytes);											//4 BYTES
				bw.Write((Int16)3001);												//2 BYTES
				bw.Write((Int16)102);												//2 BYTES
				bw.Write((Int16)0);  // 6,7 flags	 0 = uncontaminated, 1 = ... it has been messed with
				bw.Write((Int16)2764);												//2 BYTES

				foreach (Int16 i in BinaryRecord)
					{  // the raw data - all ints
					bw.Write(i);											//2 BYTES
					}

				bytes = fs.ToArray();
				}
			finally
				{
				if (bw != null)
					bw.Dispose();
				}
			return bytes;
			}

		public static byte[] RawDataOut(string RecordAsString)
			{
			byte[] bytes = null;
			BinaryWriter bw = null;
			try
				{
				int NumBytes = BytesForMRDATAIntro + (RecordAsString.Length * 2);
				MemoryStream fs = new MemoryStream(NumBytes + 1);

				bw = new BinaryWriter(fs, System.Text.Encoding.Unicode);

				bw.Write(NumBytes);											//4 BYTES
				bw.Write((Int16)3001);												//2 BYTES
				// This sub-type word is 101 here and 102 in the Int16 writer, and InterpretIntro
				// tells the two apart by it.
				bw.Write((Int16)101);												//2 BYTES
				bw.Write((Int16)0);  // 6,7 flags	 0 = uncontaminated, 1 = ... it has been messed with
				bw.Write((Int16)2764);												//2 BYTES

				foreach (char c in RecordAsString)
					{  // the raw data - all chars
					// Each char is written as a raw UInt16, so the writer's encoding does not
					// affect the output and the length stays at two bytes per char.
					bw.Write((UInt16)c);											//2 BYTES
					}

				bytes = fs.ToArray();
				}
			finally
				{
				if (bw != null)
					bw.Dispose();
				}
			return bytes;
			}

		public static void InterpretIntro(byte[] chunk, out int ByteSizeNeeded, out bool isBinary)
			{
			ByteSizeNeeded = 0;
			isBinary = false;
			// A chunk shorter than the intro makes a read throw, and the catch then leaves the
			// outputs at 0 and false.
			try
				{
				MemoryStream ms = new MemoryStream(chunk);
				BinaryReader br = new BinaryReader(ms);
				ms.Position = 0;

				int NumBytes = br.ReadInt32();
				MRDATAIntroMains mdim = (MRDATAIntroMains)br.ReadInt16();
				RawDataIntroSubs rdis = (RawDataIntroSubs)br.ReadInt16();
				br.ReadInt16();												//6, 7
				br.ReadInt16();												//2

				br.Dispose();

				// Subtracts the intro, so the result is the payload size to read next. A 22-byte
				// total gives 10.
				ByteSizeNeeded = NumBytes - BytesForMRDATAIntro;
				isBinary = (rdis == RawDataIntroSubs.RawLineBinary);
				}
			catch
				{
				}
			}

		public static Int16[] RawDataBinaryIn(byte[] RecordAsBytes)
			{
			MemoryStream fs = new MemoryStream(RecordAsBytes);
			BinaryReader br = new BinaryReader(fs);

			// Reads from the start of the array, so it expects payload bytes without the intro. An
			// odd trailing byte is ignored.
			int NumWords = RecordAsBytes.Length / 2;
			Int16[] bytes = new Int16[NumWords];

			for (int x = 0; x < NumWords; x++)
				bytes[x] = br.ReadInt16();

			br.Dispose();
			return bytes;
			}

		public static string RawDataUnicodeIn(byte[] RecordAsBytes)
			{
			MemoryStream fs = new MemoryStream(RecordAsBytes);
			BinaryReader br = new BinaryReader(fs, System.Text.Encoding.Unicode);

			// Mirrors the writer: each pair of bytes becomes one char, and an odd trailing byte is
			// ignored.
			int NumChars = RecordAsBytes.Length / 2;

			var sb = new System.Text.StringBuilder(NumChars);
			for (int x = 0; x < NumChars; x++)
				sb.Append((char)br.ReadUInt16());

			br.Dispose();
			return sb.ToString();
			}

		}
	}
