/*
 * Defines the app's Application object, which starts YourService when the process is created,
 * before any activity runs.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;

namespace Zalrorex
{
    [Application]
    public class Activity1 : Application
    {
        public Activity1(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();

            StartService(new Intent(this, typeof(YourService)));
        }
    }
}
