using System;
using System.Windows.Forms;
using MonitorTest;
using Xunit;

namespace MonitorTest.Tests
{
    public class MonitorListTests
    {
        /// <summary>
        /// The stand-in lists an adapter named like the first screen and one named like no screen:
        /// only the first screen gets a description and a friendly name.
        /// </summary>
        [Fact]
        public void GetMonitorListCopiesEachMatchingAdapterOntoItsScreen()
        {
            Screen[] screens = Screen.AllScreens;
            Assert.Equal(2, screens.Length);
            Environment.SetEnvironmentVariable("USER32_DISPLAYS",
                screens[0].DeviceName + "|Generic monitor|Desk left;Display 7|Other monitor|Wall");

            MonitorList[] monitors = EnumDisplayDevicesTest.GetMonitorList();

            Assert.Equal(2, monitors.Length);
            for (int i = 0; i < screens.Length; i++)
            {
                Assert.Equal(screens[i].DeviceName, monitors[i].MonitorId);
                Assert.Equal(screens[i].Bounds, monitors[i].Resolution);
                Assert.Equal(screens[i].WorkingArea, monitors[i].WorkingArea);
                Assert.Equal(screens[i].Primary, monitors[i].isPrimary);
            }
            Assert.Equal("Generic monitor", monitors[0].MonitorName);
            Assert.Equal("Desk left", monitors[0].FriendlyName);
            Assert.Equal("", monitors[1].MonitorName);
            Assert.Equal("", monitors[1].FriendlyName);
        }
    }
}
