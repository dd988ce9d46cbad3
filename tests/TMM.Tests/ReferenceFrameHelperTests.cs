/*
 * Checks the helper that maps reference frames. Each extended frame has a fixed JSON spelling that
 * it is written as and read back from, and the receiver's frame enum converts to the extended enum
 * and back. The source and target pick lists are the whole extended enum minus the values each
 * side cannot take.
 */
using System;
using System.Linq;
using Brimeto.Ssi.Interfaces.Gnss.Rtk;
using Xunit;
using static TMM.ReferenceFrameHelper;

namespace TMM.Tests
{
	public class ReferenceFrameHelperTests
	{
		// The spellings stored in correction settings and sent by the correction server.
		[Theory]
		[InlineData(ReferenceFrameExt.AutoSelection, "AUTO")]
		[InlineData(ReferenceFrameExt.NAD83CSRS, "NAD83-CSRS")]
		[InlineData(ReferenceFrameExt.NAD83CSRS1997, "NAD83-CSRS-1997")]
		[InlineData(ReferenceFrameExt.NAD83CSRS2002, "NAD83-CSRS-2002")]
		[InlineData(ReferenceFrameExt.NAD83CSRS2010, "NAD83-CSRS-2010")]
		[InlineData(ReferenceFrameExt.ETRF2000R05, "ETRF2000-R05")]
		[InlineData(ReferenceFrameExt.SIRGASCON, "SIRGAS-CON")]
		[InlineData(ReferenceFrameExt.NAD832011, "NAD83-2011")]
		[InlineData(ReferenceFrameExt.NAD83MA11, "NAD83-MA11")]
		[InlineData(ReferenceFrameExt.NAD83PA11, "NAD83-PA11")]
		[InlineData(ReferenceFrameExt.RGNC9193, "RGNC91-93")]
		[InlineData(ReferenceFrameExt.MAGNASIRGAS, "MAGNA-SIRGAS")]
		[InlineData(ReferenceFrameExt.ITRF2014, "ITRF2014")]
		public void JsonNamesReadAndWriteBothWays(ReferenceFrameExt frame, string json)
		{
			// Each row checks both directions, so a spelling that writes correctly but parses to
			// another frame still fails that row.
			Assert.Equal(json, ReferenceFrameToJSONString(frame));
			Assert.Equal(frame, JSONStringToReferenceFrame(json));
		}

		[Fact]
		public void EveryFrameReadsBackAsWrittenAndMatchesTheReceiversFrameByName()
		{
			// This runs over every extended value, including Off and ITRF2014_current, which have
			// no row above. An enum member added without a spelling fails here even if no
			// InlineData row names it.
			foreach (var frame in Enum.GetValues<ReferenceFrameExt>())
				Assert.Equal(frame, JSONStringToReferenceFrame(ReferenceFrameToJSONString(frame)));
			// Each receiver frame goes to the extended enum and back. This only holds if every
			// receiver value maps to an extended member that converts back to the same value.
			foreach (var frame in Enum.GetValues<ReferenceFrame>())
				Assert.Equal(frame, ConvertReferenceFrame(ConvertReferenceFrame(frame)));
			// The epoch variant has to land on the receiver's plain ITRF2014 value, since the
			// receiver enum is converted without it.
			Assert.Equal(ReferenceFrame.ITRF2014, ConvertReferenceFrame(ReferenceFrameExt.ITRF2014_current));
		}

		// Auto selection is offered only as a source, ITRF2014 at the current epoch only as a target, Off in neither.
		[Fact]
		public void SelectableFramesLeaveOutWhatTheirSideCannotUse()
		{
			var all = Enum.GetValues<ReferenceFrameExt>();

			// Order() on both sides makes the check ignore the sequence the helper returns. Except
			// yields each value once, so a duplicate in the helper's list still fails.
			Assert.Equal(all.Except(new[] { ReferenceFrameExt.Off, ReferenceFrameExt.ITRF2014_current }).Order(), GetSelectableSourceReferenceFrames().Order());
			Assert.Equal(all.Except(new[] { ReferenceFrameExt.Off, ReferenceFrameExt.AutoSelection }).Order(), GetSelectableTargetReferenceFrames().Order());
		}
	}
}
