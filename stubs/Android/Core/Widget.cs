// Stand-in for Mono.Android's Android.Widget and Android.Text: widgets keep their state, typing goes
// through the view's input filters, lists draw their rows from the adapter. Not Android.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.StandIn;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Text
{
    public interface ISpanned : Java.Lang.ICharSequence { }
    public interface IEditable : ISpanned { }

    public interface IInputFilter
    {
        Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend);
    }

    class SpannedString : Java.Lang.Object, IEditable
    {
        readonly string text;
        public SpannedString(string text) { this.text = text; }
        public override string ToString() => text;
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable) { Editable = editable; }
        public IEditable Editable { get; }
    }

}

namespace Android.Text.Method { public interface IKeyListener { } }

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        readonly string text;
        Toast(string text) { this.text = text; }
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        /// <summary>
        /// The duration is ignored in this stub, and Show only prints the text. Android uses the
        /// duration for how long the toast stays up.
        /// </summary>
        public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(context.GetString(resId));
        public void Show() => Phone.Print("toast: " + text);
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        string text = "";
        IInputFilter[] filters = new IInputFilter[0];
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        /// <summary>Setting the text runs the filters against an empty field, as Android's setText does.</summary>
        public string Text
        {
            get => text;
            set => SetTextChanged(Filter(value ?? "", ""));
        }

        /// <summary>The user types one character after another at the end of the field.</summary>
        public void Type(string typed)
        {
            foreach (char c in typed)
                SetTextChanged(text + Filter(c.ToString(), text));
        }

        string Filter(string source, string dest)
        {
            foreach (var f in filters)
            {
                var r = f.FilterFormatted(new Java.Lang.String(source), 0, source.Length, new SpannedString(dest), dest.Length, dest.Length);
                if (r != null) source = r.ToString();
            }
            return source;
        }

        void SetTextChanged(string value)
        {
            text = value;
            AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(new SpannedString(value)));
        }

        public void SetFilters(IInputFilter[] filters) { this.filters = filters; }
        public void SetText(int resid) => Text = Context.GetString(resid);
        /// <summary>
        /// The colour is not kept and Describe never shows it. Android applies it to the drawn
        /// text.
        /// </summary>
        public void SetTextColor(Android.Graphics.Color color) { }

        public override string Describe() => "\"" + text + "\"";
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
        /// <summary>
        /// The cursor position is ignored in this stub. Android moves the selection there.
        /// </summary>
        public void SetSelection(int index) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class CompoundButton : Button
    {
        public CompoundButton(Context context) : base(context) { }
        public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        bool isChecked;
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                (Parent as RadioGroup)?.ChildChecked(this);
            }
        }

        public virtual void Toggle() => Checked = !Checked;

        public override string Describe() => base.Describe() + (isChecked ? " [x]" : " [ ]");

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }
        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public override void Toggle() { if (!Checked) Checked = true; }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context) : base(context) { }
        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        public int CheckedRadioButtonId { get; private set; } = -1;

        /// <summary>
        /// Check(-1) finds no RadioButton here unless one has the default Id, so it does not clear
        /// the group. On Android, Check(-1) clears the selection.
        /// </summary>
        public void Check(int id) => (FindViewById(id) as RadioButton)?.Toggle();

        internal void ChildChecked(CompoundButton button)
        {
            if (!button.Checked) return;
            foreach (var other in Descendants().OfType<RadioButton>().Where(b => b != button)) other.Checked = false;
            CheckedRadioButtonId = button.Id;
            CheckedChange?.Invoke(this, new CheckedChangeEventArgs(button.Id));
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(int checkedId) { CheckedId = checkedId; }
            public int CheckedId { get; }
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        string image = "";
        public void SetImageResource(int resId) => image = resId == 0 ? "" : "@drawable/" + Phone.ResourceName("Drawable", resId);
        public override string Describe() => image;
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public int Progress { get; set; }
        public int Max { get; set; } = 100;
        public override string Describe() => $"{Progress}/{Max}";
    }

    public interface IAdapter
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IListAdapter : IAdapter { }
    public interface ISpinnerAdapter : IAdapter { }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public void NotifyDataSetChanged() { Phone.Touch(); }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
        public override Java.Lang.Object GetItem(int position) => Wrap.Of(this[position]);
    }

    /// <summary>What Xamarin hands Java for a .NET object: its ToString is the object's.</summary>
    class Wrap : Java.Lang.Object
    {
        readonly object value;
        Wrap(object value) { this.value = value; }
        public static Java.Lang.Object Of(object value) => value as Java.Lang.Object ?? (value == null ? null : new Wrap(value));
        public override string ToString() => value.ToString();
    }

    public class ArrayAdapter : BaseAdapter
    {
        protected readonly Context context;
        protected readonly List<object> items;
        /// <summary>
        /// The row resource id is ignored, and GetView always builds a bare TextView. Android
        /// inflates that layout for every row.
        /// </summary>
        public ArrayAdapter(Context context, int textViewResourceId, System.Collections.IEnumerable objects)
        {
            this.context = context;
            items = objects.Cast<object>().ToList();
        }

        public static ArrayAdapter CreateFromResource(Context context, int textArrayResId, int textViewResId)
            => new ArrayAdapter(context, textViewResId, context.Resources.GetStringArray(textArrayResId));

        /// <summary>
        /// The drop-down resource is ignored in this stub. Android uses it to draw the drop-down
        /// rows.
        /// </summary>
        public void SetDropDownViewResource(int resource) { }
        public override int Count => items.Count;
        public override Java.Lang.Object GetItem(int position) => Wrap.Of(items[position]);
        public override long GetItemId(int position) => position;
        public override View GetView(int position, View convertView, ViewGroup parent)
            => new TextView(context) { Text = items[position]?.ToString() };
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) : base(context, textViewResourceId, objects) { }
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context) { }
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;
        protected IAdapter adapter;

        public int Count => adapter?.Count ?? 0;
        public Java.Lang.Object GetItemAtPosition(int position) => adapter.GetItem(position);

        public void PerformItemClick(int position) => ItemClick?.Invoke(this, new ItemClickEventArgs(this, null, position, adapter.GetItemId(position)));

        protected void OnItemSelected(int position) => ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, null, position, position));

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemSelectedEventArgs : ItemClickEventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) : base(parent, view, position, id) { }
        }
    }

    public class ListView : AdapterView
    {
        public ListView(Context context) : base(context) { }
        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public IListAdapter Adapter { get => (IListAdapter)adapter; set => adapter = value; }

        /// <summary>The rows as the adapter draws them.</summary>
        public IEnumerable<View> Rows() => Enumerable.Range(0, Count).Select(i => adapter.GetView(i, null, this));
    }

    public class Spinner : AdapterView
    {
        public Spinner(Context context) : base(context) { }
        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { }

        int selected = -1;
        public ISpinnerAdapter Adapter
        {
            get => (ISpinnerAdapter)adapter;
            set { adapter = value; selected = -1; if (value.Count > 0) SetSelection(0); }
        }

        public int SelectedItemPosition => selected;
        public Java.Lang.Object SelectedItem => selected >= 0 && selected < Count ? adapter.GetItem(selected) : null;

        /// <summary>Like Android, a new selection is reported to ItemSelected from the UI thread's queue.</summary>
        public void SetSelection(int position)
        {
            if (position == selected) return;
            selected = position;
            Phone.Post(() => OnItemSelected(position));
        }

        public override string Describe() => $"\"{SelectedItem}\" ({selected + 1} of {Count})";
    }

    public class DatePicker : FrameLayout
    {
        public DatePicker(Context context) : base(context) { }
        public DatePicker(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public long MinDate { get; set; }
    }
}
