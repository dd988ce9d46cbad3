/*
 * Checks that the geoid grid parser reads the header of the embedded EGM96 grid, and that a value
 * at a known node matches it. Listing a directory must skip a file that only has the grid
 * extension.
 */
using System;
using System.IO;
using TMM.Model.Data.VerticalAdjustment;
using TMM.Resx;
using Xunit;

namespace TMM.Tests
{
	public class GeoidTests
	{
		[Fact]
		public void ParserReadsTheShippedGridAndListsOnlyGridFiles()
		{
			var directory = Directory.CreateTempSubdirectory().FullName;
			var gridPath = Path.Combine(directory, "ww15mgh.ggf");
			using (var embedded = typeof(AppResources).Assembly.GetManifestResourceStream("TMM.ww15mgh.ggf"))
			using (var file = File.Create(gridPath))
			{
				embedded.CopyTo(file);
			}
			// Has the same extension as the grid but no valid header, so ParseDirectory has to
			// leave it out.
			File.WriteAllText(Path.Combine(directory, "notagrid.ggf"), "not a grid file");

			var header = GeoidGridfileParser.Parse(gridPath);
			Assert.Equal("EGM96 (Global)", header.ModelName);
			Assert.Equal(GeoidGridfileHeaderData.GridDataTypes.Float, header.GridDataType);
			Assert.Equal(GeoidGridfileHeaderData.GridValueUnits.Meters, header.GridValuesUnit);
			Assert.True(header.IsLatitudeAscending && header.IsLongitudeAscending && header.GridWraps);

			// The grid node at 52N 20E, found from the header; EGM96 gives about 32 m there.
			var row = (int)((52 - header.LatitudeMinimum) / header.LatitudeSpacing);
			var column = (int)((20 - header.LongitudeMinimum) / header.LongitudeSpacing);
			var bytes = File.ReadAllBytes(gridPath);
			// Nodes are stored row by row, GridSizeLongitude floats of four bytes each, after a
			// fixed offset. Row and column come from truncating (degrees - minimum) / spacing.
			Assert.InRange(BitConverter.ToSingle(bytes, 146 + (row * header.GridSizeLongitude + column) * 4), 31, 33);

			var listed = GeoidGridfileParser.ParseDirectory(directory);
			Assert.Equal(gridPath, Assert.Single(listed).FileFullPath);
			Directory.Delete(directory, true);
		}
	}
}
