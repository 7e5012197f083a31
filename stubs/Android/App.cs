// Stand-in for Android: Android.App activities and fragments (Activity, ActivityAttribute,
// Result, Application, Fragment, DialogFragment, FragmentManager, FragmentTransaction). The
// device runs their lifecycles; StartActivity, Finish and fragment commits are posted to the main
// looper as on Android, so they take effect after the calling code returns.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.StandIn;
using Android.Views;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1,
        FirstUser = 1,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public bool MainLauncher { get; set; }

        public string Icon { get; set; }

        public string Name { get; set; }

        public ConfigChanges ConfigurationChanges { get; set; }
    }

    /// <summary>The app's process-wide context.</summary>
    public class Application : Context
    {
        internal Application()
        {
        }
    }

    internal enum ActivityState
    {
        Initialized,
        Created,
        Started,
        Resumed,
        Paused,
        Stopped,
        Destroyed,
    }

    public class Activity : Context
    {
        private FragmentManager fragmentManager;

        internal ActivityState State { get; private set; }

        /// <summary>The activity that asked for a result, and its request code (-1: none asked).</summary>
        internal Activity ResultTo { get; set; }

        internal int RequestCode { get; set; } = -1;

        internal Result ResultCode { get; private set; } = Result.Canceled;

        internal Intent ResultData { get; private set; }

        internal bool Finishing { get; set; }

        /// <summary>The view that SetContentView inflated.</summary>
        internal View ContentView { get; private set; }

        public Intent Intent { get; set; }

        public string Title { get; set; }

        public FragmentManager FragmentManager => fragmentManager ??= new FragmentManager(this);

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        /// <summary>The back key: closes the activity.</summary>
        public virtual void OnBackPressed()
        {
            Finish();
        }

        public void SetContentView(int layoutResID)
        {
            ContentView = LayoutInflater.From(this).Inflate(layoutResID, null);
            Device.Current.RequestLayoutPass();
        }

        public View FindViewById(int id)
        {
            return ContentView?.FindViewById(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewById(id);
        }

        public void StartActivity(Intent intent)
        {
            Device.Current.StartActivity(this, intent, -1);
        }

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            Device.Current.StartActivity(this, intent, requestCode);
        }

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public void Finish()
        {
            Device.Current.FinishActivity(this);
        }

        internal void PerformCreate()
        {
            State = ActivityState.Created;
            // The saved state is always null here, unlike Android, which passes the bundle saved
            // before the activity was re-created.
            OnCreate(null);
        }

        internal void PerformStart()
        {
            State = ActivityState.Started;
            OnStart();
            fragmentManager?.DispatchActivityState();
        }

        internal void PerformRestart()
        {
            OnRestart();
            PerformStart();
        }

        internal void PerformResume()
        {
            State = ActivityState.Resumed;
            OnResume();
            fragmentManager?.DispatchActivityState();
        }

        internal void PerformPause()
        {
            State = ActivityState.Paused;
            fragmentManager?.DispatchActivityState();
            OnPause();
        }

        internal void PerformStop()
        {
            State = ActivityState.Stopped;
            if (!Finishing)
                fragmentManager?.DispatchSaveInstanceState();
            fragmentManager?.DispatchActivityState();
            OnStop();
        }

        internal void PerformDestroy()
        {
            State = ActivityState.Destroyed;
            fragmentManager?.DispatchActivityState();
            OnDestroy();
        }

        internal void DispatchActivityResult(int requestCode, Result resultCode, Intent data)
        {
            OnActivityResult(requestCode, resultCode, data);
        }

        /// <summary>How far the activity's fragments may go in their lifecycle.</summary>
        internal FragmentState FragmentStateAllowed => State switch
        {
            ActivityState.Initialized => FragmentState.None,
            ActivityState.Created => FragmentState.ViewCreated,
            ActivityState.Started => FragmentState.Started,
            ActivityState.Resumed => FragmentState.Resumed,
            ActivityState.Paused => FragmentState.Started,
            ActivityState.Stopped => FragmentState.ViewCreated,
            _ => FragmentState.None,
        };
    }

    internal enum FragmentState
    {
        None,
        Created,
        ViewCreated,
        Started,
        Resumed,
    }

    public class Fragment : Java.Lang.Object
    {
        internal FragmentState State { get; set; }

        internal int ContainerId { get; set; }

        internal ViewGroup Container { get; set; }

        public Activity Activity { get; internal set; }

        public Context Context => Activity;

        public View View { get; internal set; }

        public Bundle Arguments { get; set; }

        internal string Tag { get; set; }

        internal FragmentManager FragmentManager { get; set; }

        public virtual void OnAttach(Context context)
        {
        }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return null;
        }

        public virtual void OnViewCreated(View view, Bundle savedInstanceState)
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnStop()
        {
        }

        public virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnDetach()
        {
        }

        /// <summary>Makes the view and puts it into its container.</summary>
        internal virtual void PerformCreateView()
        {
            View view = OnCreateView(LayoutInflater.From(Activity), Container, null);
            View = view;
            if (view != null)
            {
                Container?.AddView(view);
                OnViewCreated(view, null);
            }
        }

        internal virtual void PerformStart()
        {
            OnStart();
        }

        internal virtual void PerformStop()
        {
            OnStop();
        }

        internal virtual void PerformDestroyView()
        {
            OnDestroyView();
            if (View != null)
                Container?.RemoveView(View);
            View = null;
        }
    }

    /// <summary>A fragment shown as a dialog: Show adds it, its start shows the dialog.</summary>
    public class DialogFragment : Fragment
    {
        private bool removing;

        public Dialog Dialog { get; private set; }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            return new Dialog(Activity);
        }

        public void Show(FragmentManager manager, string tag)
        {
            manager.BeginTransaction().Add(this, tag).Commit();
        }

        internal override void PerformCreateView()
        {
            Dialog = OnCreateDialog(null);
            Dialog.Dismissed += OnDialogDismissed;
            View view = OnCreateView(LayoutInflater.From(Activity), null, null);
            View = view;
            if (view != null)
            {
                Dialog.SetContentView(view);
                OnViewCreated(view, null);
            }
        }

        internal override void PerformStart()
        {
            OnStart();
            Dialog?.Show();
        }

        internal override void PerformStop()
        {
            OnStop();
            Dialog?.Hide();
        }

        internal override void PerformDestroyView()
        {
            removing = true;
            OnDestroyView();
            Dialog?.Dismiss();
            Dialog = null;
            View = null;
        }

        /// <summary>A dialog closed by its buttons or the back key takes its fragment away.</summary>
        private void OnDialogDismissed()
        {
            if (!removing && FragmentManager != null)
            {
                removing = true;
                FragmentManager.BeginTransaction().Remove(this).Commit();
            }
        }
    }

    /// <summary>Adds and removes an activity's fragments and runs their lifecycle.</summary>
    public class FragmentManager : Java.Lang.Object
    {
        private readonly Activity activity;
        private readonly List<Fragment> added = new List<Fragment>();

        internal FragmentManager(Activity activity)
        {
            this.activity = activity;
        }

        public FragmentTransaction BeginTransaction()
        {
            return new FragmentTransaction(this);
        }

        /// <summary>The fragment last added with this tag, or null.</summary>
        public Fragment FindFragmentByTag(string tag)
        {
            for (int i = added.Count - 1; i >= 0; i--)
            {
                if (added[i].Tag == tag)
                    return added[i];
            }
            return null;
        }

        internal IReadOnlyList<Fragment> Fragments => added;

        internal void Schedule(Action transaction)
        {
            Device.Current.MainLooper.Enqueue(() =>
            {
                transaction();
                Device.Current.RequestLayoutPass();
            });
        }

        internal void ExecuteAdd(int containerViewId, Fragment fragment, string tag)
        {
            if (added.Contains(fragment))
                throw new InvalidOperationException("Fragment already added: " + fragment);
            ViewGroup container = null;
            if (containerViewId != 0)
            {
                container = activity.FindViewById(containerViewId) as ViewGroup;
                if (container == null)
                    throw new ArgumentException("No view found for id " + containerViewId + " (" + (Device.IdName(containerViewId) ?? "?") + ") for fragment " + fragment.GetType().Name);
            }
            fragment.Activity = activity;
            fragment.FragmentManager = this;
            fragment.Tag = tag;
            fragment.ContainerId = containerViewId;
            fragment.Container = container;
            added.Add(fragment);
            MoveToState(fragment, activity.FragmentStateAllowed);
        }

        internal void ExecuteRemove(Fragment fragment)
        {
            if (!added.Remove(fragment))
                return;
            MoveToState(fragment, FragmentState.None);
            fragment.Activity = null;
            fragment.FragmentManager = null;
        }

        internal void DispatchActivityState()
        {
            FragmentState target = activity.FragmentStateAllowed;
            foreach (Fragment fragment in added.ToList())
                MoveToState(fragment, target);
        }

        internal void DispatchSaveInstanceState()
        {
            foreach (Fragment fragment in added.ToList())
                fragment.OnSaveInstanceState(new Bundle());
        }

        private void MoveToState(Fragment f, FragmentState target)
        {
            while (f.State < target)
            {
                switch (f.State)
                {
                    case FragmentState.None:
                        f.OnAttach(activity);
                        // Always null here, as at 524, even where Android would pass saved state.
                        f.OnCreate(null);
                        f.State = FragmentState.Created;
                        break;
                    case FragmentState.Created:
                        f.PerformCreateView();
                        f.State = FragmentState.ViewCreated;
                        break;
                    case FragmentState.ViewCreated:
                        f.PerformStart();
                        f.State = FragmentState.Started;
                        break;
                    case FragmentState.Started:
                        f.OnResume();
                        f.State = FragmentState.Resumed;
                        break;
                }
            }
            while (f.State > target)
            {
                switch (f.State)
                {
                    case FragmentState.Resumed:
                        f.OnPause();
                        f.State = FragmentState.Started;
                        break;
                    case FragmentState.Started:
                        f.PerformStop();
                        f.State = FragmentState.ViewCreated;
                        break;
                    case FragmentState.ViewCreated:
                        if (target == FragmentState.None)
                        {
                            f.PerformDestroyView();
                            f.State = FragmentState.Created;
                        }
                        else
                            return;
                        break;
                    case FragmentState.Created:
                        f.OnDestroy();
                        f.OnDetach();
                        f.State = FragmentState.None;
                        break;
                }
            }
        }
    }

    /// <summary>Collects adds and removes; Commit posts them to the main looper.</summary>
    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentManager manager;
        private readonly List<Action> ops = new List<Action>();

        internal FragmentTransaction(FragmentManager manager)
        {
            this.manager = manager;
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
        {
            ops.Add(() => manager.ExecuteAdd(containerViewId, fragment, tag));
            return this;
        }

        public FragmentTransaction Add(Fragment fragment, string tag)
        {
            return Add(0, fragment, tag);
        }

        /// <summary>As on Android, a null fragment is taken here and fails when the commit runs.</summary>
        public FragmentTransaction Remove(Fragment fragment)
        {
            ops.Add(() => manager.ExecuteRemove(fragment ?? throw new NullReferenceException("Attempt to remove a null fragment (FragmentTransaction.Remove(null))")));
            return this;
        }

        public int Commit()
        {
            // Nothing is refused here, unlike Android, which throws IllegalStateException when the
            // same transaction is committed twice or a commit comes after the state was saved.
            Action[] toRun = ops.ToArray();
            manager.Schedule(() =>
            {
                foreach (Action op in toRun)
                    op();
            });
            // Always 0 here; Android returns a negative number unless the transaction was added to
            // the back stack.
            return 0;
        }
    }
}
