using System;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;

namespace Zalrorex.Fragments
{
    /// <summary>
    /// Opens an email chooser with the exported data file attached.
    /// </summary>
    public class FragmentSendEmail : Fragment
    {

        Button btnSend;
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_send_email, container, false);
            btnSend = view.FindViewById<Button>(Resource.Id.btnSendEmail);

            btnSend.Click += BtnSend_Click;

            return view;
        }

        private void BtnSend_Click(object sender, System.EventArgs e)
        {
            Console.WriteLine("Send Email click!");

            // With no exported file path, only a console message is written and nothing is sent.
            if (mFunction.filePath != null)
            {
                var uri = Android.Net.Uri.FromFile(new Java.IO.File(mFunction.filePath));

                var emailIntent = new Android.Content.Intent(Android.Content.Intent.ActionSend);
                // The recipient is left empty, so the user enters it in the mail app.
                emailIntent.PutExtra(Android.Content.Intent.ExtraEmail, new string[] { "" });
                emailIntent.PutExtra(Android.Content.Intent.ExtraSubject, "Zalrorex data Logger");
                emailIntent.PutExtra(Android.Content.Intent.ExtraText, "This is auto message created by Zalrorex Android App");
                emailIntent.PutExtra(Android.Content.Intent.ExtraStream, uri);
                // The "message/rfc822" type limits the chooser mainly to email apps.
                emailIntent.SetType("message/rfc822");
                StartActivity(Android.Content.Intent.CreateChooser(emailIntent, "Send data via:"));

            }
            else
            {
                Console.WriteLine("Cannot find file!");
            }
        }
    }
}
