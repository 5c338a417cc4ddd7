using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;

namespace Zalrorex.Fragments
{
    /// <summary>
    /// Draws DataMaxi rows in three columns, for loggers with one channel: position, time and
    /// channel 0.
    /// </summary>
    public class MyAdapter2 : MyAdapter
    {
        public MyAdapter2(Activity context, List<DataMaxi> items) : base(context, items)
        {
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = base.GetView(position, convertView, parent);
            view.FindViewById<TextView>(Resource.Id.txtRowRtd).Visibility = ViewStates.Gone;
            return view;
        }
    }
}
