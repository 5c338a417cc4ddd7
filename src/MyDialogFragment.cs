/*
 * Shows a modal prompt with a Cancel button over an activity and ties leaving the prompt to
 * closing that activity. It is dismissed whenever it pauses. Cancel finishes the activity only
 * when the constructor flag is set, while cancelling with back finishes it in every case.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;

namespace Zalrorex
{
    class MyDialogFragment : DialogFragment
    {
        public Button btnCancel;
        public string title { get; set; }
        private bool finishActivity;
        public override Android.Views.View OnCreateView(LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.tranfering, container, true);
            btnCancel = view.FindViewById<Button>(Resource.Id.tranferingModal_btnCancel);
            
            Dialog.SetTitle(title);

            btnCancel.Click += BtnCancel_Click;
            // Touches outside the prompt do not close it, so only Cancel, back or a pause can.
            Dialog.SetCanceledOnTouchOutside(false);
            return view;

        }

        public override void OnPause()
        {
            base.OnPause();
            // Dismissing on pause means the prompt does not come back after the activity pauses,
            // for instance when a new intent is delivered to it.
            Dismiss();
        }
        private void BtnCancel_Click(object sender, EventArgs e)
        {
            Dismiss();
            if (finishActivity)
            {
                Activity.Finish();
            }
            // This clears a static field on SettingNFCActivity each time Cancel is pressed,
            // whichever activity hosts the dialog.
            SettingNFCActivity.btnNameClick = "";
        }

        public MyDialogFragment()
        {

        }
        public MyDialogFragment(string title)
        {
            this.title = title;
        }
        public MyDialogFragment(string title, bool finishActi)
        {
            this.title = title;
            this.finishActivity = finishActi;
        }

        public override void OnCancel(IDialogInterface dialog)
        {
            base.OnCancel(dialog);
            Activity.Finish();
        }
    }
}
