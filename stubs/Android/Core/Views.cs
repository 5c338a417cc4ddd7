// Stand-in for Mono.Android's Android.Views: views are plain objects that keep their state, built
// from the app's own layout files. Not Android.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.StandIn;
using Android.Util;

namespace Android.Util
{
    public interface IAttributeSet { string GetAttributeValue(string ns, string name); }
}

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum WindowManagerFlags { KeepScreenOn = 128, Fullscreen = 1024 }

    [Flags]
    public enum SoftInput { StateHidden = 2, StateAlwaysHidden = 3, AdjustResize = 16 }

    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }
        public View(Context context, IAttributeSet attrs) : this(context) { }

        public Context Context { get; }
        public int Id { get; set; } = -1;
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Focusable { get; set; } = true;
        public Java.Lang.Object Tag { get; set; }
        public ViewGroup Parent { get; internal set; }
        public bool DrawingCacheEnabled { get; set; }
        public event EventHandler Click;

        public bool RequestFocus() => Focusable;
        public void BuildDrawingCache(bool autoScale) { }
        public void DestroyDrawingCache() { }
        /// <summary>
        /// This always gives null here, even after BuildDrawingCache. Android returns the cached
        /// bitmap once it has been built.
        /// </summary>
        public virtual Android.Graphics.Bitmap GetDrawingCache(bool autoScale) => null;

        public bool PerformClick()
        {
            if (Click == null) return false;
            Click(this, EventArgs.Empty);
            return true;
        }

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public View FindViewById(int id) => Descendants().FirstOrDefault(v => v.Id == id);

        public virtual IEnumerable<View> Descendants() { yield return this; }

        /// <summary>The view's state as the phone prints it.</summary>
        public virtual string Describe() => "";
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        readonly List<View> children = new List<View>();
        public IReadOnlyList<View> Children => children;

        public virtual void AddView(View child) { children.Add(child); child.Parent = this; }
        /// <summary>
        /// The layout params are dropped here. Android keeps them on the child.
        /// </summary>
        public void AddView(View child, LayoutParams p) => AddView(child);
        public void RemoveAllViews() { foreach (var c in children) c.Parent = null; children.Clear(); }

        public override IEnumerable<View> Descendants() => new[] { (View)this }.Concat(children.SelectMany(c => c.Descendants()));

        public class LayoutParams : Java.Lang.Object
        {
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            /// <summary>
            /// The margins are not stored in this stub. Android keeps them and uses them when
            /// laying out the view.
            /// </summary>
            public void SetMargins(int left, int top, int right, int bottom) { }
        }
    }

    class AttributeSet : IAttributeSet
    {
        readonly XElement element;
        public AttributeSet(XElement element) { this.element = element; }
        /// <summary>
        /// The namespace argument is ignored and an attribute matches on its local name alone.
        /// Android matches the namespace as well.
        /// </summary>
        public string GetAttributeValue(string ns, string name) => (string)element.Attributes().FirstOrDefault(a => a.Name.LocalName == name);
    }

    public class LayoutInflater : Java.Lang.Object
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        readonly Context context;
        LayoutInflater(Context context) { this.context = context; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            XElement layout;
            using (var s = Phone.OpenEmbedded("Resources/layout/" + Phone.ResourceName("Layout", resource) + ".axml"))
                layout = XDocument.Load(s).Root;
            var view = Build(layout);
            if (root != null && attachToRoot) { root.AddView(view); return root; }
            return view;
        }

        View Build(XElement e)
        {
            var type = ViewType(e.Name.LocalName);
            var view = (View)Activator.CreateInstance(type, context, new AttributeSet(e));
            string Attr(string n) => (string)e.Attribute(AndroidNs + n);
            if (Attr("id") is string id) view.Id = Phone.ResourceId("Id", id.Substring(id.IndexOf('/') + 1));
            if (Attr("visibility") is string vis) view.Visibility = Enum.Parse<ViewStates>(vis, true);
            if (Attr("enabled") == "false") view.Enabled = false;
            if (view is Android.Widget.TextView tv && Attr("text") is string text) tv.Text = ResolveText(text);
            if (view is Android.Widget.CompoundButton cb && Attr("checked") == "true") cb.Checked = true;
            if (view is ViewGroup group) foreach (var child in e.Elements()) group.AddView(Build(child));
            return view;
        }

        string ResolveText(string text) => text.StartsWith("@string/")
            ? context.Resources.GetString(Phone.ResourceId("String", text.Substring(8))) : text;

        static readonly Assembly Self = typeof(View).Assembly;

        /// <summary>A layout element names a stand-in class: a widget's short name, or a full Java name.</summary>
        static Type ViewType(string name)
        {
            var type = Self.GetType("Android.Widget." + name) ?? Self.GetType("Android.Views." + name)
                ?? Self.GetTypes().FirstOrDefault(t => t.FullName.Equals(name, StringComparison.OrdinalIgnoreCase) && typeof(View).IsAssignableFrom(t));
            return type ?? throw new InvalidOperationException("layout names a view the phone does not have: " + name);
        }
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        string TitleFormatted { get; }
        bool IsVisible { get; }
        IMenuItem SetVisible(bool visible);
    }

    public interface IMenu
    {
        IMenuItem FindItem(int id);
    }

    public class Menu : Java.Lang.Object, IMenu
    {
        public readonly List<MenuItem> Items = new List<MenuItem>();
        public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);
    }

    public class MenuItem : Java.Lang.Object, IMenuItem
    {
        public MenuItem(int id, string title) { ItemId = id; TitleFormatted = title; }
        public int ItemId { get; }
        public string TitleFormatted { get; private set; }
        public bool IsVisible { get; private set; } = true;
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
        public override string ToString() => TitleFormatted;
    }

    public class MenuInflater : Java.Lang.Object
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        public void Inflate(int menuRes, IMenu menu) => Load(Phone.ResourceName("Menu", menuRes), (Menu)menu);

        public static void Load(string name, Menu menu)
        {
            using (var s = Phone.OpenEmbedded("Resources/menu/" + name + ".xml"))
                foreach (var item in XDocument.Load(s).Descendants("item"))
                {
                    string id = (string)item.Attribute(AndroidNs + "id");
                    var mi = new MenuItem(Phone.ResourceId("Id", id.Substring(id.IndexOf('/') + 1)), (string)item.Attribute(AndroidNs + "title"));
                    if ((string)item.Attribute(AndroidNs + "visible") == "false") mi.SetVisible(false);
                    menu.Items.Add(mi);
                }
        }
    }

    public class Window : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; private set; }
        public void AddFlags(WindowManagerFlags flags) { Flags |= flags; Phone.Print("window flags: " + Flags); }
        /// <summary>
        /// The mode is ignored in this stub. Android sets it on the window's attributes.
        /// </summary>
        public void SetSoftInputMode(SoftInput mode) { }
    }
}
