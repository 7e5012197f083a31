// Stand-in for Android: Android.Widget (text views, buttons, edit boxes, check boxes, radio
// buttons and groups, layouts, scroll and list views, adapters, progress bars, image and video
// views, date and time pickers, toasts). Each widget holds its state and raises its events.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.StandIn;
using Android.Text;
using Android.Views;

namespace Android.Widget
{
    /// <summary>
    /// Imitates Android's widgets as views that keep their state in properties. They raise their
    /// events only when code calls the Perform methods, and each change that could move things asks
    /// the device for a layout pass.
    /// </summary>
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1,
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public enum LayoutRules
    {
        AlignParentLeft = 9,
        AlignParentTop = 10,
    }

    public class TextView : View
    {
        private string text = "";
        private IInputFilter[] filters = Array.Empty<IInputFilter>();

        public TextView(Context context) : base(context)
        {
        }

        /// <summary>The text, passed through the input filters when it is set.</summary>
        public string Text
        {
            get => text;
            set
            {
                string s = value ?? "";
                foreach (IInputFilter filter in filters)
                    s = filter.Filter(s);
                text = s;
                RequestLayout();
            }
        }

        public string Hint { get; set; }

        public GravityFlags Gravity { get; set; }

        public Typeface Typeface { get; private set; } = Typeface.Default;

        internal TypefaceStyle TypefaceStyle { get; private set; }

        internal bool AllCaps { get; private set; }

        /// <summary>The exact height that SetHeight gave, or -1.</summary>
        internal int FixedHeightPx { get; private set; } = -1;

        public void SetText(char[] text, int start, int len)
        {
            Text = new string(text, start, len);
        }

        public void SetTypeface(Typeface tf, TypefaceStyle style)
        {
            Typeface = tf;
            TypefaceStyle = style;
        }

        public void SetHeight(int pixels)
        {
            FixedHeightPx = pixels;
            RequestLayout();
        }

        public void SetAllCaps(bool allCaps)
        {
            AllCaps = allCaps;
        }

        public void SetFilters(IInputFilter[] filters)
        {
            // A null array becomes no filters here, whereas Android's SetFilters throws.
            this.filters = filters ?? Array.Empty<IInputFilter>();
        }

        /// <summary>The text as the screen shows it.</summary>
        internal string DisplayText => AllCaps ? text.ToUpperInvariant() : text;
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    /// <summary>A button with a checked state that a click toggles.</summary>
    public abstract class CompoundButton : Button
    {
        private bool isChecked;

        protected CompoundButton(Context context) : base(context)
        {
        }

        public bool Checked
        {
            get => isChecked;
            set
            {
                isChecked = value;
                if (value && ParentGroup is RadioGroup group)
                    group.ChildChecked(this);
            }
        }

        internal virtual void Toggle()
        {
            Checked = !Checked;
        }

        public override bool PerformClick()
        {
            Toggle();
            return base.PerformClick();
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
        }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context)
        {
        }

        /// <summary>A click checks a radio button; it never unchecks it.</summary>
        internal override void Toggle()
        {
            if (!Checked)
                Checked = true;
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }

        public Orientation Orientation { get; set; } = Orientation.Horizontal;
    }

    /// <summary>A vertical group of radio buttons of which at most one is checked.</summary>
    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context) : base(context)
        {
            Orientation = Orientation.Vertical;
        }

        /// <summary>The id of the checked button, or -1.</summary>
        internal int CheckedRadioButtonId { get; private set; } = NoId;

        /// <summary>Checks the button with this id and unchecks the others (-1 clears all).</summary>
        public void Check(int id)
        {
            CheckedRadioButtonId = id;
            foreach (RadioButton rb in ChildViews.OfType<RadioButton>())
            {
                if (rb.Id == id)
                {
                    if (!rb.Checked)
                        rb.Checked = true;
                }
                else if (rb.Checked)
                    rb.Checked = false;
            }
        }

        internal void ChildChecked(CompoundButton checkedButton)
        {
            CheckedRadioButtonId = checkedButton.Id;
            foreach (RadioButton rb in ChildViews.OfType<RadioButton>())
            {
                if (rb != checkedButton && rb.Checked)
                    rb.Checked = false;
            }
        }

        internal override void OnChildAdded(View child)
        {
            if (child is RadioButton rb && rb.Checked)
                ChildChecked(rb);
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            private readonly List<LayoutRules> rules = new List<LayoutRules>();

            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public void AddRule(LayoutRules verb)
            {
                rules.Add(verb);
            }
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context)
        {
        }

        /// <summary>Stretches the child to the visible height (android:fillViewport).</summary>
        internal bool FillViewport { get; set; }

        internal int ScrollX { get; private set; }

        internal int ScrollY { get; private set; }

        public void ScrollTo(int x, int y)
        {
            // The offsets are stored as given, whereas Android's ScrollView clamps them to the
            // child's bounds.
            ScrollX = x;
            ScrollY = y;
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        internal Bitmap Bitmap { get; private set; }

        public void SetImageBitmap(Bitmap bm)
        {
            Bitmap = bm;
            RequestLayout();
        }
    }

    /// <summary>Keeps the video it was given; nothing plays.</summary>
    public class VideoView : View
    {
        public VideoView(Context context) : base(context)
        {
        }

        internal string VideoSource { get; private set; }

        internal bool Playing { get; private set; }

        public void SetVideoURI(Android.Net.Uri uri)
        {
            VideoSource = uri?.ToString();
        }

        public void SetVideoPath(string path)
        {
            VideoSource = path;
        }

        public void Start()
        {
            Playing = true;
        }
    }

    /// <summary>Holds a date; the month counts from 0 as on Android.</summary>
    public class DatePicker : FrameLayout
    {
        public DatePicker(Context context) : base(context)
        {
        }

        /// <summary>
        /// Year, month and day stay 0 until UpdateDate is called, whereas Android's picker starts
        /// on the current date.
        /// </summary>
        internal int Year { get; private set; }

        internal int Month { get; private set; }

        internal int DayOfMonth { get; private set; }

        internal void UpdateDate(int year, int month, int dayOfMonth)
        {
            Year = year;
            Month = month;
            DayOfMonth = dayOfMonth;
        }
    }

    public class TimePicker : FrameLayout
    {
        public TimePicker(Context context) : base(context)
        {
        }

        /// <summary>
        /// Hour and minute start at 0 here, whereas Android's picker starts on the current time.
        /// </summary>
        internal int Hour { get; set; }

        internal int Minute { get; set; }
    }

    public interface IListAdapter
    {
        int Count { get; }

        Java.Lang.Object GetItem(int position);

        long GetItemId(int position);

        View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        public abstract int Count { get; }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);
    }

    /// <summary>
    /// Shows a list of items. With the platform's one-text-view row
    /// (Android.Resource.Layout.SimpleListItem1) each row is a TextView with the item's text.
    /// </summary>
    public class ArrayAdapter<T> : BaseAdapter
    {
        private readonly Context context;
        private readonly int resource;
        private readonly IList<T> objects;

        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects)
        {
            this.context = context;
            resource = textViewResourceId;
            this.objects = objects;
        }

        public override int Count => objects.Count;

        public override Java.Lang.Object GetItem(int position)
        {
            return objects[position]?.ToString();
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A new row is inflated on every call and convertView is ignored, unlike Android,
            // which reuses a non-null convertView.
            View view = LayoutInflater.From(context).Inflate(resource, parent, false);
            // When the row is not itself a TextView, the stub takes its first TextView descendant,
            // whereas Android's ArrayAdapter with this constructor throws.
            TextView textView = view as TextView ?? Device.AllViews(view).OfType<TextView>().First();
            textView.Text = objects[position]?.ToString();
            return view;
        }
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context)
        {
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }

            public View View { get; }

            public int Position { get; }

            public long Id { get; }
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        /// <summary>Runs the click on one item: what a tap on its row does.</summary>
        public bool PerformItemClick(View view, int position, long id)
        {
            EventHandler<ItemClickEventArgs> handler = ItemClick;
            handler?.Invoke(this, new ItemClickEventArgs(this, view, position, id));
            return handler != null;
        }
    }

    /// <summary>A list whose rows its adapter makes; the layout pass asks the adapter for them.</summary>
    public class ListView : AdapterView
    {
        private IListAdapter adapter;

        public ListView(Context context) : base(context)
        {
        }

        public IListAdapter Adapter
        {
            get => adapter;
            set
            {
                adapter = value;
                Rows = null;
                RequestLayout();
            }
        }

        /// <summary>The row views the adapter made at the last layout pass.</summary>
        internal IReadOnlyList<View> Rows { get; private set; }

        internal IReadOnlyList<View> MakeRows()
        {
            var rows = new List<View>();
            if (adapter != null)
            {
                // Every item gets a row at once, whereas Android's ListView makes only the rows on
                // screen and recycles them.
                for (int i = 0; i < adapter.Count; i++)
                    rows.Add(adapter.GetView(i, null, this));
            }
            Rows = rows;
            return rows;
        }
    }

    /// <summary>A short message; the device keeps and prints it.</summary>
    public class Toast : Java.Lang.Object
    {
        private readonly string text;

        private Toast(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// The context and duration are ignored, and only the text is kept.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(text);
        }

        public void Show()
        {
            Device.Current?.AddToast(text);
        }
    }
}
