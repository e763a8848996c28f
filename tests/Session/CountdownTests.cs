/*
 * Checks the countdown text helpers on fixed inputs and the truncation of a time to whole minutes.
 */
using System;
using Xunit;

namespace Lanes.Tests.Session
{
	public class CountdownTests
	{
		[Fact]
		public void CountdownTextsShowTheLargestUnits()
		{
			// 90061 seconds is 86400 + 3600 + 61, so one day and one hour; the 61 seconds are not
			// shown.
			Assert.Equal("1d 01h", DateTimeTools.countDownDHMS(90061));
			Assert.Equal("1h 02m", DateTimeTools.countDownDHMS(3720));
			Assert.Equal("2m 05s", DateTimeTools.countDownDHMS(125));
			Assert.Equal("7s", DateTimeTools.countDownDHMS(7));
			// Half a second gives 0s, not 1s.
			Assert.Equal("0s", DateTimeTools.countDownDHMS(0.5));
			Assert.Equal("23h", DateTimeTools.countDownHigherDigit(86399));
			// With a day left, the preview drops the 30 minutes it would otherwise show.
			Assert.Equal("1d", DateTimeTools.previewCountDown(new TimeSpan(1, 0, 30, 0)));
			Assert.Equal("1h 30m", DateTimeTools.previewCountDown(new TimeSpan(0, 1, 30, 0)));
			Assert.Equal("2h", DateTimeTools.previewCountDown(TimeSpan.FromHours(2)));
			Assert.Equal(new DateTime(2020, 5, 1, 10, 20, 0), new DateTime(2020, 5, 1, 10, 20, 59).Truncate(TimeSpan.TicksPerMinute));
		}
	}
}
