/*
 * Lays the items of a bound source out two per row, with item i in row i / 2 and column i % 2.
 * Each item is a view built from ItemTemplate whose taps run the bindable ItemSelectedCommand with
 * that item. Assigning a source resets the grid to at most two star columns and two star rows and
 * rebuilds all children. When the source is an ObservableCollection, its CollectionChanged events
 * patch Children in place. They fall back to a full rebuild when an event lacks start indices or
 * item lists, or is a Reset.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace NodeV2.Views.CustomControls
{
  public  class StationGrid : Grid
    {
       public static readonly BindableProperty ItemsSourceProperty =
           BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable<object>), typeof(StationGrid), default(IEnumerable<object>), defaultBindingMode: BindingMode.OneWay, propertyChanged: OnItemsPropertyChanged);

        public static readonly BindableProperty ItemTemplateProperty =
           BindableProperty.Create(propertyName: nameof(ItemTemplate),
               returnType: typeof(DataTemplate),
               declaringType: typeof(StationGrid),
               defaultValue: default(DataTemplate),
               defaultBindingMode: BindingMode.OneWay);


        /// <summary>
        /// Read when each item view is built, so a command assigned later reaches only views
        /// created after it.
        /// </summary>
        public static readonly BindableProperty ItemSelectedCommandProperty =
            BindableProperty.Create(propertyName: "ItemSelectedCommand",
                returnType: typeof(ICommand),
                declaringType: typeof(StationGrid),
                defaultValue: default(ICommand),
                defaultBindingMode: BindingMode.OneWay);
        public ICommand ItemSelectedCommand
        {
            get => (ICommand)GetValue(ItemSelectedCommandProperty);
            set => SetValue(ItemSelectedCommandProperty, value);
        }

        /// <summary>
        /// Definitions depend on the item count: 0 or 1 item gives one column and one row, 2 gives
        /// two columns and one row, and 3 or more gives two of each. A fifth item still gets row 2,
        /// which has no definition of its own. The definitions are set only here, when the source
        /// property changes, not on collection events.
        /// </summary>
        private static void OnItemsPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var items = (IEnumerable<object>)newvalue;
            var grid = (StationGrid)bindable;
            grid.ColumnDefinitions.Clear();
            grid.RowDefinitions.Clear();
            if (items!=null)
            {
                var count = items.Count();
                grid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = GridLength.Star
                });
                grid.RowDefinitions.Add(new RowDefinition
                {
                    Height = GridLength.Star
                });
                if (count>1)
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        Width = GridLength.Star
                    });
                }
                if (count > 2)
                {
                    grid.RowDefinitions.Add(new RowDefinition
                    {
                        Height = GridLength.Star
                    });
                }
            }
            grid.SetItems();
        }

        public DataTemplate ItemTemplate
        {
            set
            {
                SetValue(ItemTemplateProperty, value);
            }
            get
            {
                return (DataTemplate)GetValue(ItemTemplateProperty);
            }
        }

        public IEnumerable<object> ItemsSource
        {
            set
            {
                SetValue(ItemsSourceProperty, value);
            }
            get
            {
                return (IEnumerable<object>)GetValue(ItemsSourceProperty);
            }
        }

        /// <summary>
        /// Called after the definitions are reset; it clears the children, lays out the current
        /// items and points NotifySource at the source or at null.
        /// </summary>
        protected virtual void SetItems()
        {
            // Unlike ItemsStack, a plain INotifyCollectionChanged source is not watched; only an
            // ObservableCollection source is.
            Children.Clear();
         

            if (ItemsSource == null)
            {
                NotifySource = null;
                return;
            }


            var type = ItemsSource.GetType();

            AddChildren();

            if (type.IsConstructedGenericType &&
                type.GetGenericTypeDefinition() == typeof(ObservableCollection<>))
            {
                // The source itself is watched, whatever its element type.
                NotifySource = (INotifyCollectionChanged)ItemsSource;
            }
            else
            {
                NotifySource = null;
            }
        }

        /// <summary>
        /// Assigns positions from 0 in enumeration order, so the grid fills left to right, then top
        /// to bottom.
        /// </summary>
        private void AddChildren()
        {
            var i = 0;
            foreach (var item in ItemsSource)
            {
                AddChild(i++, item);
            }
        }

        /// <summary>
        /// Example: index 3 gives row 1, column 1. The index only picks the cell; the view is
        /// always appended to the end of Children.
        /// </summary>
        private void AddChild(int index, object item)
        {
            var row = index / 2;
            var column = index % 2;
            var itemView = GetItemView(item);
            SetRow(itemView, row);
            SetColumn(itemView, column);
            Children.Add(itemView);
        }

        private INotifyCollectionChanged _notifySource;

        /// <summary>
        /// Write-only; setting it moves the CollectionChanged subscription from the previously
        /// watched collection to the new one, and null stops watching.
        /// </summary>
        private INotifyCollectionChanged NotifySource
        {
            set
            {
                if (_notifySource != null)
                {
                    _notifySource.CollectionChanged -= CollectionChanged;
                }

                _notifySource = value;

                if (_notifySource != null)
                {
                    _notifySource.CollectionChanged += CollectionChanged;
                }
            }
        }

        /// <summary>
        /// Positions in Children are taken to match positions in the source, since removals and
        /// moves index Children with the event's start indices.
        /// </summary>
        void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var requiresReset = false;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewStartingIndex == -1 || e.NewItems == null)
                    {
                        requiresReset = true;
                    }
                    else
                    {
                        // New views get cells from their source positions: two items added at
                        // index 4 go to row 2, columns 0 and 1.
                        int i = e.NewStartingIndex;
                        foreach (var item in e.NewItems)
                        {
                            AddChild(i++, item);
                        }
                    }

                    break;
                case NotifyCollectionChangedAction.Move:
                    if (e.OldStartingIndex == -1 || e.NewStartingIndex == -1 || e.OldItems == null || e.NewItems == null)
                    {
                        requiresReset = true;
                    }
                    else
                    {
                        // Views are removed and kept first; repeated removal at OldStartingIndex
                        // works because each removal shifts the next moved view into that slot.
                        var items = new List<View>();
                        foreach (var item in e.OldItems)
                        {
                            items.Add(Children[e.OldStartingIndex]);
                            Children.RemoveAt(e.OldStartingIndex);
                        }

                        int i = e.NewStartingIndex;
                        foreach (var item in items)
                        {
                            // Moved views are reinserted as they are, then every child gets the
                            // cell of its current index.
                            Children.Insert(i++, item);
                        }

                        // Example: with four items, moving item 0 to index 3 puts its view last,
                        // so it goes to row 1, column 1, and the other three shift back one cell.
                        for (var j = 0; j < Children.Count; j++)
                        {
                            SetRow(Children[j], j / 2);
                            SetColumn(Children[j], j % 2);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    if (e.OldStartingIndex == -1 || e.OldItems == null)
                    {
                        requiresReset = true;
                    }
                    else
                    {
                        // Each removal at the same index takes the next old item: OldStartingIndex
                        // 1 with two old items removes children 1 and 2.
                        foreach (var item in e.OldItems)
                        {
                            Children.RemoveAt(e.OldStartingIndex);
                        }
                    }


                    break;
                case NotifyCollectionChangedAction.Replace:
                    // Only replacements that start at the same index are patched; other shapes are
                    // rebuilt.
                    if (e.OldStartingIndex == -1 || e.NewStartingIndex == -1 || e.OldItems == null ||
                        e.NewItems == null ||
                        e.OldStartingIndex != e.NewStartingIndex)
                    {
                        requiresReset = true;
                    }
                    else
                    {
                        // Old views are removed, then new ones are created and placed by AddChild
                        // at their source indices.
                        foreach (var item in e.OldItems)
                        {
                            Children.RemoveAt(e.OldStartingIndex);
                        }

                        int i = e.NewStartingIndex;
                        foreach (var item in e.NewItems)
                        {
                            AddChild(i++, item);
                        }
                    }

                    break;
                case NotifyCollectionChangedAction.Reset:
                    requiresReset = true;
                    break;
            }

            // A rebuild lays out the current ItemsSource again but keeps the row and column
            // definitions from when the source was assigned.
            if (requiresReset)
            {
                Children.Clear();
                AddChildren();
            }
        }

        /// <summary>
        /// ItemTemplate must be set before items arrive, since CreateContent is called on it
        /// directly; the item becomes both the BindingContext and the recognizer's
        /// CommandParameter.
        /// </summary>
        protected virtual View GetItemView(object item)
        {
            var view = ItemTemplate.CreateContent() as View;

            if (view == null)
                return null;

            view.BindingContext = item;
            var gesture = new TapGestureRecognizer { Command = ItemSelectedCommand, CommandParameter = item };
            AddGesture(view, gesture);
            return view;
        }

        /// <summary>
        /// Attaches the same recognizer to the view and recursively to all descendants reached
        /// through Layout&lt;View&gt; children, so a tap on a nested control also runs the command.
        /// </summary>
        protected void AddGesture(View view, TapGestureRecognizer gesture)
        {
            view.GestureRecognizers.Add(gesture);

            if (view is Layout<View> layout)
            {
                foreach (View child in layout.Children)
                {
                    AddGesture(child, gesture);
                }
            }
        }
    }
}
