using Android.StandIn;
using Android.Views;
using Android.Widget;
using Zalrorex.Phone;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zalrorex.Tests
{
    /// <summary>Starts the app on the stand-in phone with empty storage, as a user would find it.</summary>
    public abstract class PhoneTest
    {
        protected readonly PhoneConsole Phone = new PhoneConsole();
        /// <summary>
        /// A new folder per test instance; xUnit builds one instance per test, so each test starts
        /// with empty storage.
        /// </summary>
        protected readonly string Storage = Path.Combine(Path.GetTempPath(), "zalrorex-tests", Guid.NewGuid().ToString("N"));
        protected static readonly string Loggers = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/Phone/loggers"));
        protected string Screen;

        /// <summary>
        /// Invariant culture makes ToString on numbers and dates in assertions match the app's text
        /// on any machine locale.
        /// </summary>
        static PhoneTest() => System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.InvariantCulture;

        protected PhoneTest()
        {
            // These are static and shared, so tests must not run in parallel; they are set before
            // Start.
            Android.StandIn.Phone.Storage = Storage;
            Android.StandIn.Phone.DataDir = Path.Combine(Storage, "appdata");
            Screen = Phone.Start(Storage);
        }

        protected string Do(string command) => Screen = Phone.Do(command);

        protected static Android.App.Activity Top => Android.StandIn.Phone.Foreground;

        protected static string Text(string id) => Top.FindViewById<TextView>(Android.StandIn.Phone.ResourceId("Id", id)).Text;

        protected static bool Shown(string id) => Top.FindViewById(Android.StandIn.Phone.ResourceId("Id", id)).Visibility == ViewStates.Visible;
    }
}
