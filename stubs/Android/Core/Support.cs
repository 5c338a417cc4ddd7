// Stand-in for the Xamarin.Android Support libraries (v4 fragments, v7 AppCompat, design widgets).
// Not Android.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.StandIn;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.App
{
    public class Fragment : Android.App.Fragment
    {
        public new FragmentActivity Activity => (FragmentActivity)base.Activity;
    }

    public class FragmentActivity : Android.App.Activity
    {
        public FragmentManager SupportFragmentManager { get; }
        public FragmentActivity() { SupportFragmentManager = new FragmentManager(this); }
    }

    public class FragmentManager : Java.Lang.Object
    {
        readonly Android.App.Activity host;
        public FragmentManager(Android.App.Activity host) { this.host = host; }
        public FragmentTransaction BeginTransaction() => new FragmentTransaction(host);
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly Android.App.FragmentTransaction inner;
        public FragmentTransaction(Android.App.Activity host) { inner = new Android.App.FragmentTransaction(host); }
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) { inner.Replace(containerViewId, fragment); return this; }
        public int Commit() => inner.Commit();
    }

    public static class ActivityCompat
    {
        /// <summary>
        /// This is always false. Android returns true after the user has denied the permission
        /// without asking not to be asked again.
        /// </summary>
        public static bool ShouldShowRequestPermissionRationale(Android.App.Activity activity, string permission) => false;
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode) => ActivityManager.Grant(activity, permissions, requestCode);
    }
}

namespace Android.Support.V7.App
{
    public class ActionBar : Java.Lang.Object
    {
        readonly Android.App.Activity activity;
        public ActionBar(Android.App.Activity activity) { this.activity = activity; }
        public string Title { get => activity.Title; set => activity.Title = value; }
    }

    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
        public ActionBar SupportActionBar { get; }
        public AppCompatActivity() { SupportActionBar = new ActionBar(this); }
        /// <summary>
        /// The toolbar is ignored. SupportActionBar writes to the activity title whether or not
        /// this is called.
        /// </summary>
        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar) { }
    }

    public class ActionBarDrawerToggle : Java.Lang.Object, Android.Support.V4.Widget.DrawerLayout.IDrawerListener
    {
        public ActionBarDrawerToggle(Android.App.Activity activity, Android.Support.V4.Widget.DrawerLayout drawerLayout, Android.Support.V7.Widget.Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes)
        {
            activity.GetString(openDrawerContentDescRes);
            activity.GetString(closeDrawerContentDescRes);
        }
        public void SyncState() { }
    }

    public class AlertDialog : Android.App.AlertDialog
    {
        public AlertDialog(Context context) : base(context) { }

        public new class Builder : Java.Lang.Object
        {
            readonly Android.App.AlertDialog.Builder inner;
            public Builder(Context context) { inner = new Android.App.AlertDialog.Builder(context); }
            public Builder SetTitle(string title) { inner.SetTitle(title); return this; }
            public Builder SetMessage(string message) { inner.SetMessage(message); return this; }
            public Builder SetCancelable(bool cancelable) { inner.SetCancelable(cancelable); return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { inner.SetPositiveButton(text, handler); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { inner.SetNegativeButton(text, handler); return this; }
            public Android.App.AlertDialog Show() => inner.Show();
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace Android.Support.V4.Widget
{
    public class DrawerLayout : ViewGroup
    {
        public DrawerLayout(Context context) : base(context) { }
        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public interface IDrawerListener { }
        /// <summary>
        /// The listener is stored nowhere, so it never hears of the drawer opening or closing.
        /// </summary>
        public void SetDrawerListener(IDrawerListener listener) { }
        public void CloseDrawers() { }
    }
}

namespace Android.Support.Design.Widget
{
    public class NavigationView : FrameLayout
    {
        public NavigationView(Context context) : base(context) { }
        public NavigationView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            string menu = attrs.GetAttributeValue("http://schemas.android.com/apk/res-auto", "menu");
            if (menu != null) MenuInflater.Load(menu.Substring(menu.IndexOf('/') + 1), Menu);
        }

        public Menu Menu { get; } = new Menu();
        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        /// <summary>The user taps a drawer item.</summary>
        public bool Select(int itemId)
        {
            var item = Menu.FindItem(itemId);
            if (item == null) return false;
            NavigationItemSelected?.Invoke(this, new NavigationItemSelectedEventArgs(true, item));
            return true;
        }

        public override string Describe() => string.Join(", ", Menu.Items.Select(i => Phone.ResourceName("Id", i.ItemId) + " \"" + i.TitleFormatted + "\""));

        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(bool handled, IMenuItem menuItem) { Handled = handled; MenuItem = menuItem; }
            public bool Handled { get; set; }
            public IMenuItem MenuItem { get; }
        }
    }

    public class Snackbar : Java.Lang.Object
    {
        public const int LengthIndefinite = -2;
        readonly View view;
        readonly string text;
        Snackbar(View view, string text) { this.view = view; this.text = text; }

        /// <summary>
        /// The duration is ignored. Nothing times out, and LengthIndefinite behaves like any other
        /// length.
        /// </summary>
        public static Snackbar Make(View view, int resId, int duration)
        {
            if (view == null) throw new ArgumentNullException(nameof(view), "No suitable parent found from the given view. Please provide a valid view.");
            return new Snackbar(view, view.Context.GetString(resId));
        }

        public Snackbar SetAction(string text, Action<View> clickHandler)
        {
            var dialog = new Android.App.AlertDialog.Builder(view.Context).SetMessage(this.text).SetPositiveButton(text, (s, e) => clickHandler(view)).Create();
            shown = dialog;
            return this;
        }

        Android.App.Dialog shown;
        public void Show() { if (shown != null) shown.Show(); else Phone.Print("snackbar: " + text); }
    }
}
