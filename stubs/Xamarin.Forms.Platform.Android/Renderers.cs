// Stands in for the renderer base classes of Xamarin.Forms.Platform.Android that the app's renderers derive from,
// with ExportRendererAttribute and ColorExtensions. The headless platform draws nothing and creates no renderer.
using System;
using System.ComponentModel;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using AColor = Android.Graphics.Color;
using AListView = Android.Widget.ListView;
using AView = Android.Views.View;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// With no constructor, OldElement and NewElement are always null here; the platform's class
    /// takes both in its constructor.
    /// </summary>
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public abstract class VisualElementRenderer<TElement> : ViewGroup where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Never set in this stub, and OnElementChanged is never called; the platform's renderer
        /// sets Element and raises OnElementChanged.
        /// </summary>
        public TElement Element { get; }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }

    public class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        public ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            AddView(control);
        }
    }

    public class EntryRenderer : ViewRenderer<Entry, EditText>
    {
        public EntryRenderer(Context context) : base(context)
        {
        }
    }

    public class CellRenderer
    {
        protected Cell Cell { get; private set; }

        public AView GetCell(Cell item, AView convertView, ViewGroup parent, Context context)
        {
            Cell = item;
            return GetCellCore(item, convertView, parent, context);
        }

        protected virtual AView GetCellCore(Cell item, AView convertView, ViewGroup parent, Context context)
        {
            return convertView ?? new LinearLayout(context);
        }
    }

    public class ViewCellRenderer : CellRenderer
    {
    }

    public class SwitchCellView : LinearLayout
    {
        public SwitchCellView(Context context) : base(context)
        {
        }
    }

    public class TableViewRenderer : ViewRenderer<TableView, AListView>
    {
        public TableViewRenderer(Context context) : base(context)
        {
        }

        protected virtual TableViewModelRenderer GetModelRenderer(AListView listView, TableView view)
        {
            return new TableViewModelRenderer(Context, listView, view);
        }
    }

    /// <summary>The table's rows: per section a header row (a TextCell with the section's title), then its cells.</summary>
    public class TableViewModelRenderer : Java.Lang.Object
    {
        readonly Context _context;
        readonly TableView _view;

        public TableViewModelRenderer(Context context, AListView listView, TableView view)
        {
            _context = context;
            _view = view;
        }

        /// <summary>
        /// Header rows count as enabled here, since their TextCell is enabled; the platform's
        /// renderer reports headers as disabled.
        /// </summary>
        public virtual bool IsEnabled(int position)
        {
            var cell = GetCellForPosition(position);
            return cell != null && cell.IsEnabled;
        }

        public virtual AView GetView(int position, AView convertView, ViewGroup parent)
        {
            return new CellRenderer().GetCell(GetCellForPosition(position), convertView, parent, _context);
        }

        protected Cell GetCellForPosition(int position)
        {
            return _view.Root.SelectMany(section => new Cell[] { new TextCell { Text = section.Title } }.Concat(section)).ElementAtOrDefault(position);
        }
    }

    public static class ColorExtensions
    {
        public static AColor ToAndroid(this Color self)
        {
            return new AColor((byte)(self.R * 255), (byte)(self.G * 255), (byte)(self.B * 255), (byte)(self.A * 255));
        }
    }
}
