/*
 * Shows each item of a bound source as a child view built from ItemTemplate, stacked in source
 * order. A tap on any part of an item's view becomes a SelectedItem change, which raises
 * SelectedItemChanged with the item and its position. A new source clears and rebuilds all
 * children through SetItems. After that, CollectionChanged events patch Children in place so that
 * child i keeps matching source item i. They fall back to a full rebuild from ItemsSource whenever
 * an event lacks start indices or item lists, or is a Reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Input;
using Xamarin.Forms;

namespace NodeV2.Views.CustomControls
{
    public class ItemsStack : StackLayout
    {
        /// <summary>
        /// One command instance is shared by all tap recognizers built in GetItemView; its
        /// parameter is the tapped item, and assigning it to SelectedItem runs
        /// OnSelectedItemChanged.
        /// </summary>
        protected readonly ICommand ItemSelectedCommand;
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create("ItemsSource", typeof(IEnumerable<object>), typeof(ItemsStack), default(IEnumerable<object>), BindingMode.TwoWay,
                null, ItemsSourceChanged);

        /// <summary>
        /// Rebuilds every child on each new source; the handler added to the previous source is
        /// removed here.
        /// </summary>
        private static void ItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var itemStack = (ItemsStack)bindable;
            if (oldValue is INotifyCollectionChanged oldIncc)
            {
                oldIncc.CollectionChanged -= itemStack.CollectionChanged;
            }
            itemStack.SetItems();
        }

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create("SelectedItem", typeof(object), typeof(ItemsStack), null, BindingMode.TwoWay, null, OnSelectedItemChanged);


        /// <summary>
        /// The index is found by reference comparison against SelectedItem, which already holds the
        /// new value: with source [a, b, c] and b selected, the loop stops at b and passes index 1.
        /// </summary>
        private static void OnSelectedItemChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var itemStack = (ItemsStack)bindable;
            var count = 0;
            // Count is zero if ItemsSource is null when a selection is set. Count equals the item total
            // when the selected item is not found.
            foreach (var item in itemStack.ItemsSource ?? new object[0])
            {
                if (item == itemStack.SelectedItem) break;
                count++;
            }

            if (newValue == oldValue)
                return;

            itemStack.SetSelectedItem(newValue, count);
        }


        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsStack), null, BindingMode.OneWay);


        public IEnumerable ItemsSource
        {
            set
            {
                SetValue(ItemsSourceProperty, value);
            }
            get
            {
                return (IEnumerable)GetValue(ItemsSourceProperty);
            }
        }

        public object SelectedItem
        {
            set
            {
                SetValue(SelectedItemProperty, value);
            }
            get
            {
                return GetValue(SelectedItemProperty);
            }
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

        public ItemsStack()
        {
            ItemSelectedCommand = new Command<object>(item =>
            {
                SelectedItem = item;
            });
        }

        /// <summary>
        /// Runs once per new source from ItemsSourceChanged; views are created in enumeration
        /// order, so child i corresponds to the i-th item.
        /// </summary>
        protected virtual void SetItems()
        {
            Children.Clear();

            // Subscribes before the null check; the previous source is unsubscribed when
            // ItemsSource changes.
            if (ItemsSource is INotifyCollectionChanged incc)
            {
                incc.CollectionChanged += CollectionChanged;
            }

            if (ItemsSource == null)
            {
                ObservableSource = null;
                return;
            }

            var type = ItemsSource.GetType();

            foreach (object item in ItemsSource)
            {
                Children.Add(GetItemView(item));
            }

            if (type.IsConstructedGenericType && 
                type.GetGenericTypeDefinition() == typeof(ObservableCollection<>))
            {
                // Builds a new ObservableCollection of the same element type, filled from the
                // source; the as-cast keeps it only when that element type is object, and
                // otherwise leaves ObservableSource null.
                var observableCollection = Activator.CreateInstance(typeof(ObservableCollection<>).
                                            MakeGenericType(type.GenericTypeArguments), ItemsSource);
                ObservableSource = observableCollection as ObservableCollection<object>;
            }
        }

        /// <summary>
        /// ItemTemplate must be set before items arrive, since CreateContent is called on it
        /// directly. The item becomes the view's BindingContext and the tap recognizer's
        /// CommandParameter, which is how a tap identifies its item.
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
        /// Attaches the same recognizer instance to the view and recursively to every descendant
        /// reached through Layout&lt;View&gt; children, so a tap on a nested control also selects
        /// the item; descendants inside containers that are not Layout&lt;View&gt; are not reached.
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

        public event EventHandler<SelectedItemChangedEventArgs> SelectedItemChanged;

        /// <summary>
        /// Overrides receive the item and the index computed in OnSelectedItemChanged; the base
        /// only raises SelectedItemChanged, and does nothing when no handler is attached.
        /// </summary>
        protected virtual void SetSelectedItem(object selectedItem, int selectedIndex)
        {
            SelectedItemChanged?.Invoke(this, new SelectedItemChangedEventArgs(selectedItem, selectedIndex));
        }

        private ObservableCollection<object> _observableSource;

        /// <summary>
        /// Setting it moves the CollectionChanged subscription from the previous collection to the
        /// new one; null just drops the old one.
        /// </summary>
        protected ObservableCollection<object> ObservableSource
        {
            get { return _observableSource; }
            set
            {
                if (_observableSource != null)
                {
                    _observableSource.CollectionChanged -= CollectionChanged;
                }

                _observableSource = value;

                if (_observableSource != null)
                {
                    _observableSource.CollectionChanged += CollectionChanged;
                }
            }
        }

        /// <summary>
        /// Runs for whichever collection raised the event and mirrors the change in Children by
        /// position, so it relies on Children matching the source index for index.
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
                        // Inserts consecutive views from the start index: two items added at index
                        // 1 land at children 1 and 2.
                        int i = e.NewStartingIndex;
                        foreach (var item in e.NewItems)
                        {
                            Children.Insert(i++, GetItemView(item));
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
                        // The same view instances are removed first, then reinserted, so their
                        // bindings and gestures are kept. Repeated removal at OldStartingIndex
                        // works because each removal shifts the next moved view into that slot;
                        // moving one item from 0 to 2 removes child 0 and inserts it at 2.
                        var items = new List<View>();
                        foreach (var item in e.OldItems)
                        {
                            items.Add(Children[e.OldStartingIndex]);
                            Children.RemoveAt(e.OldStartingIndex);
                        }

                        int i = e.NewStartingIndex;
                        foreach (var item in items)
                        {
                            Children.Insert(i++, item);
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
                    // Replacement in place is handled only when the old and new ranges start at
                    // the same index; anything else is rebuilt.
                    if (e.OldStartingIndex == -1 || e.NewStartingIndex == -1 || e.OldItems == null ||
                        e.NewItems == null ||
                        e.OldStartingIndex != e.NewStartingIndex)
                    {
                        requiresReset = true;
                    }
                    else
                    {
                        foreach (var item in e.OldItems)
                        {
                            Children.RemoveAt(e.OldStartingIndex);
                        }

                        int i = e.NewStartingIndex;
                        foreach (var item in e.NewItems)
                        {
                            Children.Insert(i++, GetItemView(item));
                        }
                    }

                    break;
                case NotifyCollectionChangedAction.Reset:
                    requiresReset = true;
                    break;
            }

            // A rebuild reads the current ItemsSource rather than the sender and leaves all
            // subscriptions unchanged.
            if (requiresReset)
            {
                Children.Clear();
                if (ItemsSource != null)
                {
                    foreach (var item in ItemsSource)
                    {
                        Children.Add(GetItemView(item));
                    }
                }
            }
        }
    }
}
