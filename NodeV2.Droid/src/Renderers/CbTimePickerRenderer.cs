/*
 * Shows the shared CbTimePicker control on Android as a read-only EditText that opens a native
 * TimePickerDialog when it gains focus or is clicked. OnElementChanged creates the text box and
 * hooks its events, and ShowTimePicker builds the dialog once and then reuses it, seeding it from
 * Element.Time each time. Because the renderer is the dialog's listener, the dialog calls
 * OnTimeSet, which writes the chosen time back to the element, updates the text and notifies the
 * control.
 */
using System;
using Android.App;
using Android.Content;
using Android.Text.Format;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using NodeV2.Views.CustomControls;
using NodeV2.Droid.Renderers;

[assembly: ExportRenderer(typeof(CbTimePicker), typeof(CbTimePickerRenderer))]

namespace NodeV2.Droid.Renderers {
    public class CbTimePickerRenderer : ViewRenderer<CbTimePicker, EditText>, TimePickerDialog.IOnTimeSetListener {
        private CbTimePicker _cbTimePicker;
        private TimePickerDialog _timePickerDialog;
        private readonly Context _localContext;

        public CbTimePickerRenderer(Context context) : base(context) {
            _localContext = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<CbTimePicker> e) {
            base.OnElementChanged(e);
            SetNativeControl(new EditText(_localContext));
            if (Control != null) {
                _cbTimePicker = e.NewElement;
                // The box first shows the current clock time in 24-hour form, not Element.Time,
                // until the user picks a time.
                Control.Text = $"{DateTime.Now:HH:mm}";
                Control.KeyListener = null; // infallible way to disable keyboard input
                Control.FocusChange += OnFocusChange;
                Control.Click += (sender, args) => ShowTimePicker();
            }
        }

        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
            if (_timePickerDialog != null) {
                _timePickerDialog.Dispose();
            }
        }

        private void OnFocusChange(object sender, Android.Views.View.FocusChangeEventArgs e) {
            if (e.HasFocus) {
                ShowTimePicker();
            }
        }
        private void ShowTimePicker() {
            if (_timePickerDialog == null) {
                var is24Hour = DateFormat.Is24HourFormat(_localContext);
                // The dialog is created on first show and follows the device's 24-hour setting;
                // later shows only reset it to the element's current time.
                _timePickerDialog = new TimePickerDialog(_localContext, this, Element.Time.Hours, Element.Time.Minutes, is24Hour);
            }
            else {
                _timePickerDialog.UpdateTime(Element.Time.Hours, Element.Time.Minutes);
            }
            _timePickerDialog.Show();
        }
        public void OnTimeSet(Android.Widget.TimePicker view, int hourOfDay, int minute) {
            var time = new TimeSpan(hourOfDay, minute, 0);
            Element.SetValue(Xamarin.Forms.TimePicker.TimeProperty, time);
            // For a TimeSpan, hh is the hours component, 0 to 23, so 14:05 shows as "14:05" rather
            // than a 12-hour value.
            Control.Text = $"{time:hh\\:mm}";
            // This passes the control's Time, which the SetValue above has already updated when
            // the control is the rendered element.
            _cbTimePicker?.OnTimeWasSet(_cbTimePicker.Time);
        }
    }
}
