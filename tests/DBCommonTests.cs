/*
 * Checks how DBCommon picks the shift code for a time of day and how it builds a shift code
 * number.
 */
using System;
using DAL;
using Xunit;

namespace Tests
{
    public class DBCommonTests
    {
        [Fact]
        public void CurrentShiftCodeTakesNightShiftAcrossMidnight()
        {
            // 10:00 gives shift 1 and 15:00 gives shift 2. Both 23:30 and 03:00 on the next day
            // give shift 3, so the night shift spans midnight.
            Assert.Equal("1", DBCommon.DbGetCurrentShiftCode(new DateTime(2026, 12, 14, 10, 0, 0)));
            Assert.Equal("2", DBCommon.DbGetCurrentShiftCode(new DateTime(2026, 12, 14, 15, 0, 0)));
            Assert.Equal("3", DBCommon.DbGetCurrentShiftCode(new DateTime(2026, 12, 14, 23, 30, 0)));
            Assert.Equal("3", DBCommon.DbGetCurrentShiftCode(new DateTime(2026, 12, 15, 3, 0, 0)));
        }

        [Fact]
        public void ShiftCodeIsPlazaThenMinuteThenTwoDigitLane()
        {
            // The minute is read before and after the call, so the test still passes if the clock
            // moves to the next minute during it.
            string before = DateTime.Now.ToString("yyyyMMddHHmm");
            long code = DBCommon.GenerateShiftCode("5401", "7");
            string after = DateTime.Now.ToString("yyyyMMddHHmm");

            // For plaza 5401 at 10:30 on 14 Dec 2026, lane 7 gives 540120261214103007: the lane is
            // padded to two digits.
            Assert.Contains(code.ToString(), new[] { "5401" + before + "07", "5401" + after + "07" });
        }
    }
}
