using Android.App;
using Android.Content;

namespace Zalrorex
{
    /// <summary>
    /// Registered as the app's Application class in code, so OnCreate runs once per process before
    /// any activity and starts YourService.
    /// </summary>
    [Activity(Label = "Activity1")]
    public class Activity1 : Application
    {
        public override void OnCreate()
        {
            base.OnCreate();

            StartService(new Intent(this, typeof(YourService)));
        }
    }
}
