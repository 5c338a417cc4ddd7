using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;

namespace Zalrorex.Fragments
{
    /// <summary>
    /// Draws DataMaxi rows in four columns: position, time, channel 0 and channel 1.
    /// </summary>
    public class MyAdapter : BaseAdapter<DataMaxi>
    {
        private Activity context;
        private List<DataMaxi> items;

        public MyAdapter(Activity context, List<DataMaxi> items)
        {
            this.context = context;
            this.items = items;
        }

        public override DataMaxi this[int position] => items[position];

        public override int Count => items.Count;

        public override long GetItemId(int position)
        {
            // The id is only the position, so it does not follow an item if the list changes.
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A recycled row is reused as it is. A new row is inflated with no parent, which drops
            // the layout parameters of its XML root.
            View view = convertView ?? context.LayoutInflater.Inflate(Resource.Layout.row_data, null);
            view.FindViewById<TextView>(Resource.Id.txtRowIndex).Text = items[position].index;
            view.FindViewById<TextView>(Resource.Id.txtRowTime).Text = items[position].time;
            view.FindViewById<TextView>(Resource.Id.txtRowNtc).Text = items[position].ntcTemp;
            view.FindViewById<TextView>(Resource.Id.txtRowRtd).Text = items[position].rtdTemp;
            return view;
        }
    }
}
