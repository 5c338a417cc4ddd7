/*
 * A started service that cannot be bound: OnBind returns null, and OnStartCommand leaves the
 * restart policy to the base class.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;


namespace Zalrorex
{
    [Service]
    public class YourService : Service
    {
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        [return: GeneratedEnum]
        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            return base.OnStartCommand(intent, flags, startId);
        } 
    }
}
