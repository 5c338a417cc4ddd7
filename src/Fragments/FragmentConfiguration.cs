using System;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;

namespace Zalrorex.Fragments
{
    /// <summary>
    /// Edits the FTP upload settings and email recipient stored in the "Zalrorex" shared
    /// preferences.
    /// </summary>
    public class FragmentConfiguration : Fragment
    {
        Button btnSave;

        EditText txtIP, txtPort, txtUsername, txtPassword, txtReceiverMail, txtRemotePath;
        string ip, port, username, password, email, remotePath;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Until the user saves, the defaults below are used and shown in the fields.
            var _preferences = Android.App.Application.Context.GetSharedPreferences("Zalrorex", FileCreationMode.Private);

            ip = _preferences.GetString("FTPIP", "203.0.113.10");
            port = _preferences.GetString("FTPPort", "21");
            username = _preferences.GetString("FTPUsername", "anounymous");
            password = _preferences.GetString("FTPPassword", "anounymous");
            email = _preferences.GetString("ReceiverEmail", "sample@email.com");
            remotePath = _preferences.GetString("RemotePath", "public_html/Zalrorex");

        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View fragment = inflater.Inflate(Resource.Layout.fragment_email_configuration, container, false);
            btnSave = fragment.FindViewById<Button>(Resource.Id.btnSave);
            txtIP = fragment.FindViewById<EditText>(Resource.Id.txtServerIp);
            txtPort = fragment.FindViewById<EditText>(Resource.Id.txtServerPort);
            txtUsername = fragment.FindViewById<EditText>(Resource.Id.txtServerUsername);
            txtPassword = fragment.FindViewById<EditText>(Resource.Id.txtServerPassword);
            txtReceiverMail = fragment.FindViewById<EditText>(Resource.Id.txtReceiverMail);
            txtRemotePath = fragment.FindViewById<EditText>(Resource.Id.txtRemotePath);

            txtIP.Text = ip;
            txtPort.Text = port;
            txtUsername.Text = username;
            txtPassword.Text = password;
            txtReceiverMail.Text = email;
            txtRemotePath.Text = remotePath;

            btnSave.Click += BtnSave_Click;
            return fragment;
        }

        private void BtnSave_Click(object sender, System.EventArgs e)
        {
            // Checks run in order and stop at the first failure with a toast, so nothing is saved
            // unless every check passes.
            if (txtIP.Text.Length < 7)
            {
                Toast.MakeText(Context, "Invalid Ip Address", ToastLength.Short).Show();
                return;
            }
            if (txtPort.Text.Length < 1)
            {
                Toast.MakeText(Context, "Invalid port", ToastLength.Short).Show();
                return;
            }
            if (txtUsername.Text.Length < 1)
            {
                Toast.MakeText(Context, "Username incorrect", ToastLength.Short).Show();
                return;
            }
            if (txtPassword.Text.Length < 1)
            {
                Toast.MakeText(Context, "Password incorrect", ToastLength.Short).Show();
                return;
            }
            // The email check only requires a non-empty value that contains "@".
            if (txtReceiverMail.Text.Length < 1 || !txtReceiverMail.Text.Contains("@"))
            {
                Toast.MakeText(Context, "Email incorrect", ToastLength.Short).Show();
                return;
            }
            if (txtRemotePath.Text.Length < 1)
            {
                Toast.MakeText(Context, "Optinal remote path incorrect", ToastLength.Short).Show();
                return;
            }

            saveset();

        }

        /// <summary>
        /// Writes all six fields under the same keys OnCreate reads, so they load the next time the
        /// fragment is created.
        /// </summary>
        protected void saveset()
        {
            var _preferences = Context.GetSharedPreferences("Zalrorex", FileCreationMode.Private);

            var editor = _preferences.Edit();

            editor.PutString("FTPIP", txtIP.Text);
            editor.PutString("FTPPort", txtPort.Text);
            editor.PutString("FTPUsername", txtUsername.Text);
            editor.PutString("FTPPassword", txtPassword.Text);
            editor.PutString("ReceiverEmail", txtReceiverMail.Text);
            editor.PutString("RemotePath", txtRemotePath.Text);
            // Commit writes synchronously on the calling thread.
            editor.Commit();
        }

        protected void retrieveset()
        {
            var _preferences = Android.App.Application.Context.GetSharedPreferences("MyApp", FileCreationMode.Private);
            var prefName = _preferences.GetString("PrefName", null);
            System.Console.WriteLine("Xaaaaa" + prefName);
        }
    }
}
