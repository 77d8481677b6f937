/*
 * Replaces the Android renderer for every ViewCell: the base class builds the native view, then
 * the cell's AutomationId is copied into its ContentDescription so UI tests can find it.
 */
using Android.Content;
using Android.Views;
using NodeV2.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;


[assembly: ExportRenderer(typeof(ViewCell), typeof(CbViewCellRenderer))]

namespace NodeV2.Droid.Renderers {
    public class CbViewCellRenderer : ViewCellRenderer {
        protected override Android.Views.View GetCellCore(Cell item, Android.Views.View convertView, ViewGroup parent, Context context) {
            var view = base.GetCellCore(item, convertView, parent, context);
            view.ContentDescription = Cell.AutomationId; //this allows us to use xamarin.calabash.android to search by named id
            return view;
        }
    }
}
