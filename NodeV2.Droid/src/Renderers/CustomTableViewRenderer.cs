/*
 * Restyles CustomTableView rows on Android. The table renderer swaps in a nested model renderer,
 * which takes each row view the base class builds and checks the cell's exact type. It then
 * follows a fixed path of child indexes down to the row's label TextView and recolors it. TextCell
 * rows get the table's header text color, micro text size and a colored divider. SwitchCell and
 * CbSwitchCell rows get a white background and black text. If any step finds a child of an
 * unexpected type, the view is returned as built.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using NodeV2.Views.CustomControls;
using NodeV2.Views.UserControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;
using NodeV2.Droid.Renderers;
using TextAlignment = Android.Views.TextAlignment;

[assembly: ExportRenderer (typeof (CustomTableView), typeof (CustomTableViewRenderer))]

namespace NodeV2.Droid.Renderers {
    public class CustomTableViewRenderer : TableViewRenderer {
        public CustomTableViewRenderer (Context context) : base (context) {
        }

        /// <summary>
        /// The base renderer asks for this model renderer, so returning the custom one sends every
        /// row through the GetView override below.
        /// </summary>
        protected override TableViewModelRenderer GetModelRenderer (
            Android.Widget.ListView listView, TableView view) {
            return new CustomHeaderTableViewModelRenderer (Context, listView, view);
        }


        class CustomHeaderTableViewModelRenderer : TableViewModelRenderer {
            readonly CustomTableView _customTableView;

            public CustomHeaderTableViewModelRenderer (Context context, Android.Widget.ListView listView, TableView view) :
                base (context, listView, view) {
                // The as cast leaves this null for a plain TableView, and GetView then returns
                // base views untouched.
                _customTableView = view as CustomTableView;
            }

            public override bool IsEnabled (int position) {
                // A position with no cell, as reported by GetCellForPosition, is disabled
                // regardless of what the base class says.
                return GetCellForPosition (position) != null && base.IsEnabled (position);
            }

            public override AView GetView (int position, AView convertView, ViewGroup parent) {
                var view = base.GetView (position, convertView, parent);
                if (_customTableView == null) {
                    return view;
                }

                var cell = GetCellForPosition (position);

                // The comparisons are on the exact type, so subclasses of these cell types get no
                // restyling.
                if (cell.GetType () == typeof (TextCell)) {
                    // Any exception in this block is caught and ignored, so the row is returned
                    // with whatever styling was applied before the failure.
                    try {
                        var layout1 = view as LinearLayout;
                        if (layout1 == null) {
                            return view;
                        }

                        // Expected layout: the outer LinearLayout's child 0, then that view's
                        // child 1, then its child 0 is the label.
                        var layout2 = layout1.GetChildAt (0) as LinearLayout;
                        if (layout2 == null) {
                            return view;
                        }

                        var layout3 = layout2.GetChildAt (1) as LinearLayout;
                        if (layout3 == null) {
                            return view;
                        }

                        var textView = layout3.GetChildAt (0) as TextView;
                        if (textView == null) {
                            return view;
                        }

                        // The outer layout's second child is treated as the divider and takes the
                        // table's header background color.
                        var divider = layout1.GetChildAt (1);
                        textView.SetTextColor (_customTableView.GroupHeaderTextColor.ToAndroid ());
                        // The size is in dip, taken from the Forms Micro named size for a Label.
                        textView.SetTextSize (ComplexUnitType.Dip, (float) Device.GetNamedSize (NamedSize.Micro, typeof (Label)));
                        textView.TextAlignment = TextAlignment.Center;
                        textView.Gravity = GravityFlags.Left;
                        divider.SetBackgroundColor (_customTableView.GroupHeaderBackgroundColor.ToAndroid ());
                    } catch (Exception) {
                    }
                } else if (cell.GetType () == typeof (SwitchCell)) {
                    var layout1 = view as LinearLayout;
                    if (layout1 == null) {
                        return view;
                    }

                    // The background is set before descending, so it stays white even if a later
                    // lookup returns early.
                    layout1.SetBackgroundColor (Color.White.ToAndroid ());
                    // For a SwitchCell the label is child 0 of child 1 inside the SwitchCellView.
                    var layout2 = layout1.GetChildAt (0) as SwitchCellView;
                    if (layout2 == null) {
                        return view;
                    }

                    var layout3 = layout2.GetChildAt (1) as LinearLayout;
                    if (layout3 == null) {
                        return view;
                    }

                    var textView = layout3.GetChildAt (0) as TextView;
                    if (textView == null) {
                        return view;
                    }

                    textView.SetTextColor (Color.Black.ToAndroid ());
                } else if (cell.GetType () == typeof (CbSwitchCell)) {
                    var layout1 = view as LinearLayout;
                    if (layout1 == null) {
                        return view;
                    }

                    layout1.SetBackgroundColor (Color.White.ToAndroid ());
                    // For a CbSwitchCell the label is reached by taking child 0 at three nested
                    // ViewGroup levels.
                    var layout2 = layout1.GetChildAt (0) as ViewGroup;
                    if (layout2 == null) {
                        return view;
                    }

                    var layout3 = layout2.GetChildAt (0) as ViewGroup;
                    if (layout3 == null) {
                        return view;
                    }

                    var layout4 = layout3.GetChildAt (0) as ViewGroup;
                    if (layout4 == null) {
                        return view;
                    }

                    var textView = layout4.GetChildAt (0) as TextView;
                    if (textView == null) {
                        return view;
                    }

                    textView.SetTextColor (Color.Black.ToAndroid ());
                }

                return view;
            }

            /// <summary>
            /// Visits every descendant depth first and passes an indent three spaces longer to each
            /// level; the recursion stops at views that are not groups.
            /// </summary>
            public void WriteOutTheWholeShebang (string indent, AView view) {
                var group = view as ViewGroup;
                if (group != null) {
                    for (var i = 0; i < group.ChildCount; i++) {
                        var child = group.GetChildAt (i);
                        WriteOutTheWholeShebang (indent + "   ", child);
                    }
                }
            }
        }
    }
}
