/*
 * Checks that an AutorunInfo keeps the offline drive that was in force when it was made, even
 * after offline mode is switched off.
 */
using ReUnlocker.UI;
using Xunit;

namespace ReUnlocker.Tests
{
    public class WinPEHelperTests
    {
        [Fact]
        public void AutorunInfoKeepsTheOfflineDriveOfTheMomentItWasMade()
        {
            try
            {
                WinPEHelper.OfflineSystemDrive = @"D:\";
                Assert.True(WinPEHelper.IsOfflineMode);
                var entry = new AutorunInfo();

                WinPEHelper.OfflineSystemDrive = null;

                Assert.False(WinPEHelper.IsOfflineMode);
                Assert.Equal(@"D:\", entry.OfflineTarget);
                Assert.Null(new AutorunInfo().OfflineTarget);
            }
            finally
            {
                // The drive is a shared static, so it is reset here even when an assertion fails.
                WinPEHelper.OfflineSystemDrive = null;
            }
        }
    }
}
