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
    public class MyAdapter2 : BaseAdapter<DataMaxi>
    {
        private Activity context;
        private List<DataMaxi> items;

        public MyAdapter2(Activity context, List<DataMaxi> items)
        {
            this.context = context;
            this.items = items;
        }

        public override DataMaxi this[int position] => items[position];

        public override int Count => items.Count;

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView ?? context.LayoutInflater.Inflate(Resource.Layout.row_data2, null);
            view.FindViewById<TextView>(Resource.Id.txtRowIndex).Text = items[position].index;
            view.FindViewById<TextView>(Resource.Id.txtRowTime).Text = items[position].time;
            view.FindViewById<TextView>(Resource.Id.txtRowNtc).Text = items[position].ntcTemp;
            return view;
        }
    }
}
