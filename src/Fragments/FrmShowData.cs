using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;

namespace Zalrorex.Fragments
{
    /// <summary>
    /// Lists the recorded readings in pages of rowSize rows, with one numbered button per page.
    /// </summary>
    public class FrmShowData : Fragment
    {
        private LinearLayout mLinearScroll;
        private ListView mListView;
        DataMaxi dataMAxi;
        private List<DataMaxi> listMaxiTemp;
        private USBDevice dev;
        private int pageCount;
        /// <summary>
        /// Page size; the paging arithmetic and the index of each row depend on it.
        /// </summary>
        private int rowSize = 100;
        List<Button> listAllButton = new List<Button>();

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            listMaxiTemp = new List<DataMaxi>();
        }

        /// <summary>
        /// Highlights the tapped page button in orange-red, resets the others to white, and loads
        /// that page.
        /// </summary>
        private void BtnPage_Click(object sender, EventArgs e)
        {
            Button pageButton = (Button)sender;
            foreach (Button item in listAllButton)
            {
                item.SetTextColor(Color.White);
            }
            pageButton.SetTextColor(Color.OrangeRed);
            // The button Id is the zero-based page index assigned when the buttons are created.
            addItem(pageButton.Id);
        }

        public FrmShowData(USBDevice dev)
        {
            this.dev = dev;

        }
        /// <summary>
        /// For the system to recreate the fragment; it then has no device and shows no view until
        /// GraphActivity.OnStart replaces it.
        /// </summary>
        public FrmShowData()
        {
        }



        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            if (dev == null)
                return null;
            // Clears buttons left from an earlier view creation so the list holds only this view's
            // buttons.
            listAllButton.Clear();
            View fragment = inflater.Inflate(Resource.Layout.fragment_DataLogger, container, false);
            mLinearScroll = fragment.FindViewById<LinearLayout>(Resource.Id.linearscroll);
            mListView = fragment.FindViewById<ListView>(Resource.Id.list_alldata);
            // Rounds the page count up, so 250 readings give 2 full pages plus 1, which is 3
            // buttons; zero readings give no buttons.
            pageCount = (dev.myChannelInfo[0].channelData.Count / rowSize);
            if (dev.myChannelInfo[0].channelData.Count % rowSize != 0)
            {
                pageCount = pageCount + 1;
            }
            for (int i = 0; i < pageCount; i++)
            {
                Button pageButton = new Button(this.Context);
                LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams(120, ViewGroup.LayoutParams.WrapContent);
                layoutParams.SetMargins(5, 2, 2, 2);
                pageButton.SetTextColor(Color.White);
                // A page button's Id is its zero-based page index, and addItem uses it to find the
                // first row; the label is one-based.
                pageButton.Id = i;
                pageButton.Text = (i + 1).ToString();

                mLinearScroll.AddView(pageButton, layoutParams);
                pageButton.Click += this.BtnPage_Click;
                listAllButton.Add(pageButton);

            }
            // The first page is loaded when the view opens; its button keeps the default white
            // text.
            addItem(0);

            return fragment;
        }

        /// <summary>
        /// Fills listMaxiTemp with one page of rows and rebinds the list; the page index is btnId.
        /// </summary>
        private void addItem(int btnId)
        {
            listMaxiTemp.Clear();
            // Only the first page begins with a header row, so it shows 101 rows when it is full.
            if (btnId == 0)
            {

                string ntc = "Ambient Temp (°" + dev.unit + ")";
                string rtd;
                if (dev.deviceType == "PEXO-53rh" || dev.deviceType == "PEXO-47" || dev.deviceType == "PEXO-20")
                {
                    rtd = "Humidity (%)";
                }
                else
                {
                    rtd = "Probe Temp (°" + dev.unit + ")";
                }

                dataMAxi = new DataMaxi();
                dataMAxi.index = "Pos";
                dataMAxi.time = "Time";
                dataMAxi.ntcTemp = ntc;
                // The second column header is set only when a second channel exists.
                if (dev.myChannelInfo.Count > 1)
                {
                    dataMAxi.rtdTemp = rtd;
                }

                listMaxiTemp.Add(dataMAxi);
            }
            // The last page runs to the end of channel 0 and may be short, e.g. rows 201 to 250 of
            // 250.
            if (btnId >= pageCount - 1)
            {
                if (dev.myChannelInfo.Count > 1)
                {
                    for (int i = btnId * rowSize; i < dev.myChannelInfo[0].channelData.Count; i++)
                    {
                        dataMAxi = new DataMaxi();
                        dataMAxi.index = (i + 1).ToString();
                        // The time is derived from the first reading, e.g. with a 60 s interval,
                        // index 150 is startofGraph plus 9000 s.
                        dataMAxi.time = dev.startofGraph.AddSeconds(i * dev.interval.TotalSeconds).ToString();
                        dataMAxi.ntcTemp = dev.myChannelInfo[0].channelData[i].ToString();
                        // Channel 1 is read at the same index as channel 0, so both must hold at
                        // least as many readings.
                        dataMAxi.rtdTemp = dev.myChannelInfo[1].channelData[i].ToString();
                        listMaxiTemp.Add(dataMAxi);
                    }
                }
                else
                {
                    for (int i = btnId * rowSize; i < dev.myChannelInfo[0].channelData.Count; i++)
                    {
                        dataMAxi = new DataMaxi();
                        dataMAxi.index = (i + 1).ToString();
                        dataMAxi.time = dev.startofGraph.AddSeconds(i * dev.interval.TotalSeconds).ToString();
                        dataMAxi.ntcTemp = dev.myChannelInfo[0].channelData[i].ToString();
                        listMaxiTemp.Add(dataMAxi);
                    }
                }

            }
            else
            {
                // Pages other than the last always hold exactly rowSize readings.
                int start = btnId * rowSize;
                if (dev.myChannelInfo.Count > 1)
                {
                    for (int i = start; i < start + rowSize; i++)
                    {
                        dataMAxi = new DataMaxi();
                        dataMAxi.index = (i + 1).ToString();
                        dataMAxi.time = dev.startofGraph.AddSeconds(i * dev.interval.TotalSeconds).ToString();
                        dataMAxi.ntcTemp = dev.myChannelInfo[0].channelData[i].ToString();
                        dataMAxi.rtdTemp = dev.myChannelInfo[1].channelData[i].ToString();
                        listMaxiTemp.Add(dataMAxi);
                    }
                }
                else
                {
                    for (int i = start; i < start + rowSize; i++)
                    {
                        dataMAxi = new DataMaxi();
                        dataMAxi.index = (i + 1).ToString();
                        dataMAxi.time = dev.startofGraph.AddSeconds(i * dev.interval.TotalSeconds).ToString();
                        dataMAxi.ntcTemp = dev.myChannelInfo[0].channelData[i].ToString();
                        listMaxiTemp.Add(dataMAxi);
                    }
                }
            }
            setView();
        }

        /// <summary>
        /// Chooses the adapter from the channel count; a new adapter is bound on every page change.
        /// </summary>
        private void setView()
        {
            if (dev.myChannelInfo.Count == 1)
            {
                mListView.Adapter = new MyAdapter2(Activity, listMaxiTemp);
            }
            else
            {
                mListView.Adapter = new MyAdapter(Activity, listMaxiTemp);
            }
        }
    }
}
