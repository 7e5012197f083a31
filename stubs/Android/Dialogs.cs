// Stand-in for Android: Android.App dialogs (Dialog, AlertDialog and its Builder,
// DatePickerDialog, TimePickerDialog). Show puts a dialog on the device; pressing one of its
// buttons runs the button's handler and dismisses the dialog.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public class Dialog : Java.Lang.Object
    {
        public Dialog(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        internal string Title { get; private set; }

        /// <summary>The view that SetContentView gave.</summary>
        internal View ContentView { get; private set; }

        internal bool CanceledOnTouchOutside { get; private set; } = true;

        /// <summary>False while hidden; the dialog stays on the device.</summary>
        internal bool Hidden { get; private set; }

        /// <summary>Raised once the dialog has left the device.</summary>
        internal event Action Dismissed;

        public void SetTitle(string title)
        {
            Title = title;
        }

        public void SetContentView(View view)
        {
            ContentView = view;
            Device.Current?.RequestLayoutPass();
        }

        public void SetCanceledOnTouchOutside(bool cancel)
        {
            CanceledOnTouchOutside = cancel;
        }

        public void Show()
        {
            Hidden = false;
            Device.Current.ShowDialog(this);
        }

        public void Hide()
        {
            Hidden = true;
            Device.Current?.RequestLayoutPass();
        }

        public void Dismiss()
        {
            if (Device.Current != null && Device.Current.RemoveDialog(this))
                Dismissed?.Invoke();
        }

        public void Cancel()
        {
            // Cancel only dismisses the dialog in this stub, while in Android a listener set with
            // SetOnCancelListener also runs before the dismissal.
            Dismiss();
        }

        /// <summary>The views the dialog shows, from top to bottom.</summary>
        internal virtual IEnumerable<View> WindowViews()
        {
            if (ContentView != null)
                yield return ContentView;
        }
    }

    public class AlertDialog : Dialog
    {
        internal const int ButtonPositive = -1;
        internal const int ButtonNegative = -2;
        internal const int ButtonNeutral = -3;

        private readonly SortedDictionary<int, (string Text, EventHandler<DialogClickEventArgs> Handler)> buttons =
            new SortedDictionary<int, (string, EventHandler<DialogClickEventArgs>)>();

        protected AlertDialog(Context context) : base(context)
        {
        }

        internal string Message { get; private set; }

        internal View CustomTitle { get; set; }

        internal View View { get; private set; }

        /// <summary>The buttons as they stand from left to right: neutral, negative, positive.</summary>
        internal IEnumerable<(int Which, string Text)> Buttons => buttons.Select(b => (b.Key, b.Value.Text));

        public void SetMessage(string message)
        {
            Message = message;
        }

        public void SetView(View view)
        {
            View = view;
            Device.Current?.RequestLayoutPass();
        }

        /// <summary>The positive button.</summary>
        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler)
        {
            buttons[ButtonPositive] = (text, handler);
        }

        /// <summary>The negative button.</summary>
        public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler)
        {
            buttons[ButtonNegative] = (text, handler);
        }

        /// <summary>The neutral button.</summary>
        public void SetButton3(string text, EventHandler<DialogClickEventArgs> handler)
        {
            buttons[ButtonNeutral] = (text, handler);
        }

        /// <summary>Runs the button's handler, then dismisses the dialog.</summary>
        internal void PerformButtonClick(int which)
        {
            buttons[which].Handler?.Invoke(this, new DialogClickEventArgs(which));
            Dismiss();
        }

        internal override IEnumerable<View> WindowViews()
        {
            if (CustomTitle != null)
                yield return CustomTitle;
            if (View != null)
                yield return View;
            foreach (View v in base.WindowViews())
                yield return v;
        }

        public class Builder : Java.Lang.Object
        {
            private string title;
            private string message;
            private View customTitle;

            public Builder(Context context)
            {
                Context = context;
            }

            public Context Context { get; }

            public Builder SetTitle(string title)
            {
                this.title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                this.message = message;
                return this;
            }

            public Builder SetCustomTitle(View customTitleView)
            {
                customTitle = customTitleView;
                return this;
            }

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(Context);
                dialog.SetTitle(title);
                dialog.SetMessage(message);
                dialog.CustomTitle = customTitle;
                return dialog;
            }

            public AlertDialog Show()
            {
                AlertDialog dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }

    /// <summary>A dialog with a date picker; OK hands the picked date to the listener.</summary>
    public class DatePickerDialog : AlertDialog
    {
        public interface IOnDateSetListener
        {
            void OnDateSet(DatePicker view, int year, int month, int dayOfMonth);
        }

        public DatePickerDialog(Context context, IOnDateSetListener listener, int year, int month, int dayOfMonth) : base(context)
        {
            var picker = new DatePicker(context);
            picker.UpdateDate(year, month, dayOfMonth);
            SetView(picker);
            // The button labels are fixed English strings here, while Android's DatePickerDialog
            // takes its OK and Cancel labels from the platform's localized resources.
            SetButton("OK", (s, e) => listener?.OnDateSet(picker, picker.Year, picker.Month, picker.DayOfMonth));
            SetButton2("Cancel", (s, e) => { });
        }
    }

    /// <summary>A dialog with a time picker; OK hands the picked time to the listener.</summary>
    public class TimePickerDialog : AlertDialog
    {
        public interface IOnTimeSetListener
        {
            void OnTimeSet(TimePicker view, int hourOfDay, int minute);
        }

        public TimePickerDialog(Context context, IOnTimeSetListener listener, int hourOfDay, int minute, bool is24HourView) : base(context)
        {
            // The is24HourView argument is ignored in this stub, while in Android it chooses
            // between a 24-hour and an AM/PM clock face.
            var picker = new TimePicker(context) { Hour = hourOfDay, Minute = minute };
            SetView(picker);
            // The labels are fixed English strings here, while Android's TimePickerDialog takes
            // its OK and Cancel labels from localized platform resources.
            SetButton("OK", (s, e) => listener?.OnTimeSet(picker, picker.Hour, picker.Minute));
            SetButton2("Cancel", (s, e) => { });
        }
    }
}
