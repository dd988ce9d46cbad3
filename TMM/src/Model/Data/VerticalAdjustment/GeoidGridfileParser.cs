/*
 * Reads only the fixed 146-byte header of geoid grid files into GeoidGridfileHeaderData and never
 * touches the grid values after it. Parse(string) walks the buffer with one running index through
 * small helpers, each decoding one field and advancing the index by that field's size, so the
 * fields must be read in file order. A file whose tag lacks the expected marker yields null, and
 * the list overload drops those nulls, so ParseDirectory returns headers only for recognised files
 * matching *.ggf.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Text;
using System.Collections.Generic;

namespace TMM.Model.Data.VerticalAdjustment
{
	public class GeoidGridfileParser
	{

		public static GeoidGridfileHeaderData Parse(string fileFullPath)
		{
			using (FileStream fileStream = File.Open(fileFullPath, FileMode.Open, FileAccess.Read))
			{
				GeoidGridfileHeaderData headerData = new GeoidGridfileHeaderData() { FileFullPath = fileFullPath };

				// Header layout: a 2-byte version, a 14-byte tag, a 32-byte name, six doubles, two
				// int32 sizes, four doubles and a 2-byte window, which ends at offset 138, where
				// the eight flag bytes start.
				byte[] buffer = new byte[146];
				fileStream.Read(buffer, 0, 146);

				int currentParsingIndex = 0;
				headerData.Version = ParseNextInt16AndMoveIndex(buffer, ref currentParsingIndex);

				var tagString = ParseNextStringAndMoveIndex(buffer, ref currentParsingIndex, 14);
				if (!tagString.Contains("TNL GRID FILE"))
					return null;

				// The name field is padded with NUL characters, and those are stripped; any other
				// trailing characters stay.
				headerData.ModelName = ParseNextStringAndMoveIndex(buffer, ref currentParsingIndex, 32).Replace("\0", string.Empty);
				headerData.LatitudeMinimum = ParseNextDoubleAndMoveIndex(buffer, ref currentParsingIndex);
				headerData.LatitudeMaximum = ParseNextDoubleAndMoveIndex(buffer, ref currentParsingIndex);
				headerData.LongitudeMinimum = ParseNextDoubleAndMoveIndex(buffer, ref currentParsingIndex);
				headerData.LongitudeMaximum = ParseNextDoubleAndMoveIndex(buffer, ref currentParsingIndex);
				headerData.LatitudeSpacing = ParseNextDoubleAndMoveIndex(buffer, ref currentParsingIndex);
				headerData.LongitudeSpacing = ParseNextDoubleAndMoveIndex(buffer, ref currentParsingIndex);
				headerData.GridSizeLatitude = ParseNextInt32AndMoveIndex(buffer, ref currentParsingIndex);
				headerData.GridSizeLongitude = ParseNextInt32AndMoveIndex(buffer, ref currentParsingIndex);
				headerData.GridNorthPole = ParseNextDoubleAndMoveIndex(buffer, ref currentParsingIndex);
				headerData.GridSouthPole = ParseNextDoubleAndMoveIndex(buffer, ref currentParsingIndex);
				headerData.GridMissing = ParseNextDoubleAndMoveIndex(buffer, ref currentParsingIndex);
				headerData.GridScalar = ParseNextDoubleAndMoveIndex(buffer, ref currentParsingIndex);
				headerData.GridWindow = ParseNextInt16AndMoveIndex(buffer, ref currentParsingIndex);

				var gridFlagsBuffer = new byte[8];
				// Offset 138 equals the running index after GridWindow, but the flag bytes are
				// copied by absolute offset instead of through the index.
				Array.Copy(buffer, 138, gridFlagsBuffer, 0, 8);
				// BitArray numbers bits from the least significant bit of the first byte, so
				// indexes 0 to 7 are byte 138, 32 to 35 are the low four bits of byte 142, and 40
				// to 43 are the low four bits of byte 143.
				BitArray gridFlags = new BitArray(gridFlagsBuffer);
				headerData.GridWraps = gridFlags[0];
				headerData.GridIsScaled = gridFlags[1];
				headerData.GridHasMissingValues = gridFlags[2];
				headerData.NorthPoleHasExplicitValue = gridFlags[3];
				headerData.SouthPoleHasExplicitValue = gridFlags[4];
				headerData.GridUsesXYInsteadOfLatitudeAndLongitude = gridFlags[5];
				headerData.GridAxisReversed = gridFlags[6];
				headerData.BasedOnWGS84 = gridFlags[7];
				// Bytes 139 to 141 lie inside the flag block but are read here as whole-byte
				// codes, not as bits.
				headerData.GridValuesUnit = (GeoidGridfileHeaderData.GridValueUnits)buffer[139];
				headerData.DefaultInterpolationStrategy = (GeoidGridfileHeaderData.InterpolationStrategies)buffer[140];
				headerData.GridDataType = (GeoidGridfileHeaderData.GridDataTypes)buffer[141];
				headerData.IsLatitudeAscending = gridFlags[32];
				headerData.IsLatitudeDescending = gridFlags[33];
				headerData.IsLatitudeNorthings = gridFlags[34];
				headerData.IsLatitudeSouthings = gridFlags[35];
				headerData.IsLongitudeAscending = gridFlags[40];
				headerData.IsLongitudeDescending = gridFlags[41];
				headerData.IsLongitudeEastings = gridFlags[42];
				headerData.IsLongitudeWestings = gridFlags[43];

				return headerData;
			}
		}

		/// <summary>
		/// BitConverter decodes in the platform's byte order, and each helper advances the index by
		/// exactly the number of bytes it consumed.
		/// </summary>
		private static short ParseNextInt16AndMoveIndex(byte[] buffer, ref int index)
		{
			short result = BitConverter.ToInt16(buffer, index);
			index += 2;
			return result;
		}

		private static int ParseNextInt32AndMoveIndex(byte[] buffer, ref int index)
		{
			int result = BitConverter.ToInt32(buffer, index);
			index += 4;
			return result;
		}

		private static string ParseNextStringAndMoveIndex(byte[] buffer, ref int index, int length)
		{
			string result = Encoding.ASCII.GetString(buffer, index, length);
			index += length;
			return result;
		}

		private static double ParseNextDoubleAndMoveIndex(byte[] buffer, ref int index)
		{
			double result = BitConverter.ToDouble(buffer, index);
			index += 8;
			return result;
		}

		/// <summary>
		/// Blank paths are skipped before any file is opened, and files rejected by the tag check
		/// are dropped; exceptions from opening or reading a file are not caught here, so one such
		/// exception ends the whole call.
		/// </summary>
		private static List<GeoidGridfileHeaderData> Parse(IEnumerable<string> filePathList)
		{
			return filePathList.Where(filePath => !string.IsNullOrWhiteSpace(filePath)).Select(Parse).Where(headerData => headerData != null).ToList();
		}

		/// <summary>
		/// Files are matched by the *.ggf pattern only; the overloads below default to the top
		/// directory, without subfolders.
		/// </summary>
		public static List<GeoidGridfileHeaderData> ParseDirectory(DirectoryInfo directory, SearchOption searchOption)
		{
			return Parse(directory.GetFiles("*.ggf", searchOption).Select(file => file.FullName));
		}

		public static List<GeoidGridfileHeaderData> ParseDirectory(string directoryFullPath, SearchOption searchOption)
		{
			return ParseDirectory(new DirectoryInfo(directoryFullPath), searchOption);
		}

		public static List<GeoidGridfileHeaderData> ParseDirectory(string directoryFullPath)
		{
			return ParseDirectory(directoryFullPath, SearchOption.TopDirectoryOnly);
		}
	}
}
