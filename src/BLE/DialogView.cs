/*
 * Shows at most one message dialog at a time through a shared static reference, and runs all
 * dialog work on the activity's UI thread.
 */
using Android.App;
using System.Threading;

namespace Zalrorex.BLE
{
    public static class DialogView
    {
        private static Dialog _currentDialog;

        public static void ShowDialog(string message, Activity currentActivity)
        {
            // Blocks the calling thread for 100 ms before posting; called on the UI thread, this
            // stalls it.
            Thread.Sleep(100);

            currentActivity.RunOnUiThread(() =>
            {
                LocalShowDialog(message, currentActivity);
            });
        }

        public static void CloseDialog(Activity currentActivity)
        {
            currentActivity.RunOnUiThread(() =>
            {
                if (_currentDialog != null && _currentDialog.IsShowing)
                {
                    _currentDialog.Dismiss();
                }
            });
        }

        private static void LocalShowDialog(string message, Activity currentActivity)
        {
            // Already on the UI thread here, so RunOnUiThread dismisses at once and the old dialog
            // is gone before the reference is replaced.
            CloseDialog(currentActivity);

            AlertDialog.Builder builder = new AlertDialog.Builder(currentActivity);
            builder.SetMessage(message);
            _currentDialog = builder.Create();
            _currentDialog.Show();
        }
    }
}
