/*
 * Pins down DirectInputCalibrator's static helpers: how axis names, axis indexes and state offsets
 * map to each other, and how a device key is built from VID and PID.
 */
using DalsaNex.Services;
using Xunit;

namespace DalsaNex.Tests
{
    public class DirectInputCalibratorTests
    {
        [Theory]
        [InlineData("Rx", 3)]
        [InlineData("Slider0", 6)]
        [InlineData("Throttle", -1)]
        public void NameToAxisIndex_AcceptsShortNamesAndRejectsUnknown(string name, int index)
        {
            Assert.Equal(index, DirectInputCalibrator.NameToAxisIndex(name));
        }

        [Fact]
        public void IndexNameAndOffsetRules_AgreeForEveryAxis()
        {
            // Axis fields sit four bytes apart, so axis i is found at offset i*4 for the eight
            // axes 0 to 7, and its name must map back to the same index.
            for (int index = 0; index < 8; index++)
            {
                Assert.Equal(index, DirectInputCalibrator.NameToAxisIndex(DirectInputCalibrator.AxisIndexToName(index)));
                Assert.Equal(index, DirectInputCalibrator.OffsetToAxisIndex(index * 4));
            }
            // Indexes without a short name get a generic "Axis N" label. Offset 2 is not on a
            // four-byte boundary and 32 is past the last axis, so both give -1.
            Assert.Equal("Axis 9", DirectInputCalibrator.AxisIndexToName(9));
            Assert.Equal(-1, DirectInputCalibrator.OffsetToAxisIndex(2));
            Assert.Equal(-1, DirectInputCalibrator.OffsetToAxisIndex(32));
        }

        [Fact]
        public void GetDeviceKey_FormatsVidAndPidAsFourHexDigits()
        {
            Assert.Equal("VID_046D&PID_C24F", DirectInputCalibrator.GetDeviceKey(0x046D, 0xC24F));
        }
    }
}
