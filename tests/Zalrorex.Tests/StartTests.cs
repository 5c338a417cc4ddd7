using Android.StandIn;

namespace Zalrorex.Tests
{
    public class StartTests : PhoneTest
    {
        [Fact]
        public void StartShowsHomeScreenWithZonesAndService()
        {
            Assert.Contains("== MainActivity1", Screen);
            Assert.Contains("imageview ImageView @drawable/ZalrorexfulllogoWline", Screen);
            foreach (var id in new[] { "btnNfc", "btnBLE", "btnOpenfile", "btnExit" }) Assert.Contains(id + " Button", Screen);
            Assert.Contains("service started: YourService", Screen);
            // Single fails on a missing or duplicated ID.
            var zone = MyTimeZone.ListTimeZone.Single(z => z.TimeZoneID == "Tokyo Standard Time");
            Assert.Equal("(UTC+09:00) Osaka, Sapporo, Tokyo", zone.DispalayName);
            // Type[0] holds the IANA name matching the Windows-style ID.
            Assert.Equal("Asia/Tokyo", zone.Type[0]);
            // Every entry needs an ID, since lookups match on TimeZoneID.
            Assert.All(MyTimeZone.ListTimeZone, z => Assert.NotNull(z.TimeZoneID));
        }

        [Fact]
        public void NfcMenuKeepsScreenOnAndExitReleasesIt()
        {
            Do("tap btnNfc");
            Assert.Contains("== NfcActivity \"Zalrorex\"", Screen);
            foreach (var id in new[] { "btnStatusMonitoring", "btnReadData", "btnGeneralInformation", "btnOpen", "btnExit" }) Assert.Contains(id + " Button", Screen);
            // The wake lock is held only while NfcActivity is open; Exit must release it.
            Assert.Contains("wake lock acquired", Screen);
            Do("tap btnExit");
            Assert.Contains("wake lock released", Screen);
            Assert.Contains("== MainActivity1", Screen);
        }

        [Fact]
        public void ExitClosesEveryScreen()
        {
            Do("tap btnExit");
            Assert.Contains("activity finished: MainActivity1", Screen);
            Assert.Contains("no screen left", Screen);
            // Exit from the home screen finishes the last activity, which closes the phone
            // session.
            Assert.True(Phone.Closed);
        }
    }
}
