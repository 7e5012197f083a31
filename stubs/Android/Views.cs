// Stand-in for Android: Android.Views (View, ViewGroup and its LayoutParams, ViewTreeObserver,
// LayoutInflater and the view enums). Views hold their state and raise their events; the device's
// layout pass sets Width, Height and IsLaidOut and raises ViewTreeObserver.GlobalLayout.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.StandIn;

namespace Android.Views
{
    /// <summary>
    /// Imitates Android's view classes. Each view keeps its state in plain fields, and every change
    /// that could alter the layout asks the current device for a layout pass instead of measuring
    /// anything itself.
    /// </summary>
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        Right = 5,
    }

    public enum LayoutDirection
    {
        Ltr = 0,
        Rtl = 1,
    }

    /// <summary>Raises GlobalLayout after each layout pass over the view's window.</summary>
    public sealed class ViewTreeObserver : Java.Lang.Object
    {
        public event EventHandler GlobalLayout;

        internal bool HasGlobalLayoutHandlers => GlobalLayout != null;

        internal void DispatchOnGlobalLayout()
        {
            GlobalLayout?.Invoke(this, EventArgs.Empty);
        }
    }

    public class View : Java.Lang.Object
    {
        public const int NoId = -1;

        private int id = NoId;
        private ViewStates visibility = ViewStates.Visible;
        private ViewGroup.LayoutParams layoutParameters;

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public int Id
        {
            get => id;
            set => id = value;
        }

        public ViewStates Visibility
        {
            get => visibility;
            set
            {
                visibility = value;
                RequestLayout();
            }
        }

        public ViewGroup.LayoutParams LayoutParameters
        {
            get => layoutParameters;
            set
            {
                layoutParameters = value;
                RequestLayout();
            }
        }

        public LayoutDirection LayoutDirection { get; set; }

        /// <summary>Set by the layout pass.</summary>
        public int Width { get; internal set; }

        /// <summary>Set by the layout pass.</summary>
        public int Height { get; internal set; }

        /// <summary>True once a layout pass has measured the view.</summary>
        public bool IsLaidOut { get; internal set; }

        public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();

        internal ViewGroup ParentGroup { get; set; }

        internal int PaddingLeftPx { get; private set; }
        internal int PaddingTopPx { get; private set; }
        internal int PaddingRightPx { get; private set; }
        internal int PaddingBottomPx { get; private set; }
        internal int MinimumHeightPx { get; private set; }
        internal Color? BackgroundColor { get; private set; }

        public event EventHandler Click;

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeftPx = left;
            PaddingTopPx = top;
            PaddingRightPx = right;
            PaddingBottomPx = bottom;
            RequestLayout();
        }

        public void SetMinimumHeight(int minHeight)
        {
            MinimumHeightPx = minHeight;
            RequestLayout();
        }

        public void SetBackgroundColor(Color color)
        {
            BackgroundColor = color;
        }

        /// <summary>Runs the view's click: what a tap on it does.</summary>
        public virtual bool PerformClick()
        {
            EventHandler handler = Click;
            handler?.Invoke(this, EventArgs.Empty);
            return handler != null;
        }

        public View FindViewById(int id)
        {
            // Unlike Android, where FindViewById(NoId) gives null, here a view whose id was never
            // set matches a lookup of -1 and returns itself.
            if (this.id == id)
                return this;
            foreach (View child in ChildViews)
            {
                View found = child.FindViewById(id);
                if (found != null)
                    return found;
            }
            return null;
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewById(id);
        }

        /// <summary>The views inside this one, in order.</summary>
        internal virtual IReadOnlyList<View> ChildViews => Array.Empty<View>();

        internal void RequestLayout()
        {
            Device.Current?.RequestLayoutPass();
        }
    }

    public class ViewGroup : View
    {
        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }

            /// <summary>The share of spare room in a LinearLayout (layout_weight).</summary>
            internal float WeightValue { get; set; }
        }

        public void AddView(View child)
        {
            // Android throws when the child already has a parent, but this stub quietly removes it
            // from the old group and moves it here.
            child.ParentGroup?.RemoveView(child);
            children.Add(child);
            child.ParentGroup = this;
            OnChildAdded(child);
            RequestLayout();
        }

        public void RemoveView(View view)
        {
            if (children.Remove(view))
            {
                view.ParentGroup = null;
                RequestLayout();
            }
        }

        internal virtual void OnChildAdded(View child)
        {
        }

        internal override IReadOnlyList<View> ChildViews => children;
    }

    /// <summary>
    /// Builds views from the layout files in Resources/layout of the app's output folder.
    /// </summary>
    public class LayoutInflater : Java.Lang.Object
    {
        private readonly Context context;

        private LayoutInflater(Context context)
        {
            this.context = context;
        }

        public static LayoutInflater From(Context context)
        {
            return new LayoutInflater(context);
        }

        public View Inflate(int resource, ViewGroup root)
        {
            return Inflate(resource, root, root != null);
        }

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            View view = LayoutFiles.Inflate(context, resource);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }
    }
}
