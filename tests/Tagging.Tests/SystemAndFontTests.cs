/*
 * Tests that the video check accepts a machine exactly at a fixed minimum but refuses one that
 * falls short on any single measure or has a listed processor, and that the font replacement list
 * maps a font name to its replacement.
 */
using BelbeTra.VendingMachines.Tagging.Core;
using BelbeTra.VendingMachines.Tagging.Core.Utils;
using Xunit;

namespace BelbeTra.VendingMachines.Tagging.Tests
{
    public class SystemAndFontTests
    {
        /// <summary>
        /// The fourth argument lists processor names separated by semicolons.
        /// </summary>
        private static readonly Win32Utils.SystemInfo Minimum = new Win32Utils.SystemInfo(2.0, 2, 4, "Atom;Celeron", 4);

        [Fact]
        public void VideoIsEnabledOnAMachineThatMeetsTheMinimum()
        {
            Assert.True(Win32Utils.isCPUVideoEnable(Minimum, new Win32Utils.SystemInfo(2.0, 2, 4, "Intel Core i5", 4)));
        }

        [Theory]
        [InlineData(1.9, 2, 4, "Intel Core i5", 4)]
        [InlineData(3.0, 1, 4, "Intel Core i5", 8)]
        [InlineData(3.0, 4, 2, "Intel Core i5", 8)]
        [InlineData(3.0, 4, 8, "Intel Core i5", 3.5)]
        [InlineData(3.0, 4, 8, "Intel CELERON N4000", 8)]
        public void VideoIsRefusedBelowTheMinimumOrOnARejectedProcessor(double ghz, int cores, int logicalCores, string name, double memory)
        {
            Assert.False(Win32Utils.isCPUVideoEnable(Minimum, new Win32Utils.SystemInfo(ghz, cores, logicalCores, name, memory)));
        }

        [Fact]
        public void FontReplacementsApplyAndBlankEntriesAreIgnored()
        {
            var list = new FontReplacementList();
            // Splitting gives "Comic Sans MS=Arial", an empty string and "  "; the last two must
            // be ignored.
            list.SetReplacements("Comic Sans MS=Arial;;  ".Split(';'));

            Assert.Equal("Arial", list.GetReplacement("Comic Sans MS"));
            // A font with no entry is expected back unchanged.
            Assert.Equal("Verdana", list.GetReplacement("Verdana"));
        }
    }
}
