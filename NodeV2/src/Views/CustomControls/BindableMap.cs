/*
 * Keeps a Xamarin.Forms map in step with view-model data. BindableMap turns a bound list of
 * view-model pins into BindablePin objects held in one private collection, and that collection
 * becomes the map's ItemsSource. If the bound list is an ObservableCollection, its change events
 * keep the private collection up to date. Each BindablePin keeps a reference to the view-model pin
 * it came from; that reference is used for removal and to send NewPosition back. Setting Region
 * moves the visible area of the map.
 */
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using NodeV2.Service.Interface;
using NodeV2.Helpers;

using Xamarin.Forms;
using Xamarin.Forms.Maps;
using System.Diagnostics;
using NodeV2.ViewModels.Maps;
using System;

namespace NodeV2.Views.CustomControls
{
	public class BindablePin : Xamarin.Forms.Maps.Pin
	{
		public BindablePin()
		{
			System.Diagnostics.Trace.WriteLine($"BindablePin {GetHashCode()}");
		}

		public static readonly BindableProperty NewPositionProperty =
		BindableProperty.Create(
			propertyName: nameof(NewPosition),
			returnType: typeof(NodeV2.Service.Interface.Position),
			declaringType: typeof(BindableMap),
			defaultValue: default(NodeV2.Service.Interface.Position),
			propertyChanged: OnNewPositionChanged);

		/// <summary>
		/// This writes straight into ModelPin, so ModelPin must already be set before NewPosition
		/// changes.
		/// </summary>
		private static void OnNewPositionChanged(BindableObject bindable, object oldValue, object newValue)
		{
			BindablePin bindablePin = (BindablePin)bindable;
			Trace.WriteLine($"{oldValue} to {newValue}");
			bindablePin.ModelPin.NewPosition = (NodeV2.Service.Interface.Position)newValue;
		}

		public NodeV2.Service.Interface.Position NewPosition
		{
			get { return (NodeV2.Service.Interface.Position)GetValue(NewPositionProperty); }
			set { SetValue(NewPositionProperty, value); }
		}

		public static readonly BindableProperty ModelPinProperty =
		BindableProperty.Create(
			propertyName: nameof(ModelPin),
			returnType: typeof(NodeV2.ViewModels.Maps.Pin),
			declaringType: typeof(BindableMap),
			defaultValue: default(NodeV2.ViewModels.Maps.Pin));

		public NodeV2.ViewModels.Maps.Pin ModelPin
		{
			get { return (NodeV2.ViewModels.Maps.Pin)GetValue(ModelPinProperty); }
			set { SetValue(ModelPinProperty, value); }
		}
	}

	public class BindableMap : Map
	{
		/// <summary>
		/// There is only one instance of this collection, and it is changed in place. The map's
		/// ItemsSource points at it, so the map follows every Add, Remove and Clear.
		/// </summary>
		private readonly ObservableCollection<BindablePin> pins = new ObservableCollection<BindablePin>();

		public BindableMap()
		{
		}

		public static readonly BindableProperty RegionProperty =
		BindableProperty.Create(
			propertyName: nameof(Region),
			returnType: typeof(NodeV2.ViewModels.Maps.MapSpan),
			declaringType: typeof(BindableMap),
			propertyChanged: OnRegionChanged,
			defaultValue: default(NodeV2.ViewModels.Maps.MapSpan));

		public NodeV2.ViewModels.Maps.MapSpan Region
		{
			get { return (NodeV2.ViewModels.Maps.MapSpan)GetValue(RegionProperty); }
			set { SetValue(RegionProperty, value); }
		}

		/// <summary>
		/// Converts the view-model span into a Forms MapSpan with the same centre and the same
		/// degree extents. For example, a centre of (52.5, 13.4) with 0.1 by 0.2 degrees becomes a
		/// span of that size around that point, and the map then moves there.
		/// </summary>
		private static void OnRegionChanged(BindableObject bindable, object oldValue, object newValue)
		{
			BindableMap bindableMap = (BindableMap)bindable;
			NodeV2.ViewModels.Maps.MapSpan modelMapSpan = (NodeV2.ViewModels.Maps.MapSpan)newValue;
			double latitude = modelMapSpan.Center.Latitude;
			double longitude = modelMapSpan.Center.Longitude;
			Xamarin.Forms.Maps.MapSpan newRegion =
				new Xamarin.Forms.Maps.MapSpan(new Xamarin.Forms.Maps.Position(latitude, longitude),
												modelMapSpan.LatitudeDegrees,
												modelMapSpan.LongitudeDegrees);

			Trace.WriteLine($"Moving to {latitude} {longitude}");
			bindableMap.MoveToRegion(newRegion);
		}

		public static readonly BindableProperty PinItemsSourceProperty =
		BindableProperty.Create(
			propertyName: nameof(PinItemsSource),
			returnType: typeof(IList),
			declaringType: typeof(BindableMap),
			propertyChanged: PinItemsSourceChanged,
			defaultValue: default(IList));
		public IList PinItemsSource
		{
			get { return (IList)GetValue(PinItemsSourceProperty); }
			set { SetValue(PinItemsSourceProperty, value); }
		}

		/// <summary>
		/// Binding a new list first unsubscribes from the old list, then empties pins, then
		/// rebuilds it from the new list. A plain IList that is not observable is copied only once,
		/// at this point. If the new value is null, pins is left empty.
		/// </summary>
		private static void PinItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
		{
			BindableMap bindableMap = (BindableMap)bindable;
			if (oldValue != null)
			{
				if (oldValue is ObservableCollection<NodeV2.ViewModels.Maps.Pin> observableOldValue)
				{
					observableOldValue.CollectionChanged -= bindableMap.PinCollectionChanged;
				}
			}

			bindableMap.pins.Clear();

			if (newValue != null)
			{
				if (newValue is ObservableCollection<NodeV2.ViewModels.Maps.Pin> observableNewValue)
				{
					observableNewValue.CollectionChanged += bindableMap.PinCollectionChanged;
				}

				// Items already in the new collection are copied here; later ones appear through
				// change events.
				bindableMap.AddPins(((IList)newValue).OfType<NodeV2.ViewModels.Maps.Pin>().ToList());
				// Here ItemsSource is pointed at the private collection, not at the bound list, so
				// the map only ever sees BindablePin objects.
				bindableMap.ItemsSource = bindableMap.pins;
			}
		}

		private void PinCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
		{
			switch (args.Action)
			{
				case NotifyCollectionChangedAction.Add:
					AddPins(args.NewItems);
					break;

				case NotifyCollectionChangedAction.Remove:
					RemovePins(args.OldItems);
					break;

				// A replace is handled as a remove followed by an append, so the replacement pins
				// go to the end of pins instead of taking the old position.
				case NotifyCollectionChangedAction.Replace:
					RemovePins(args.OldItems);
					AddPins(args.NewItems);
					break;

				case NotifyCollectionChangedAction.Reset:
					pins.Clear();
					AddPins(args.NewItems);
					break;
			}
		}

		/// <summary>
		/// Pins are matched by their ModelPin reference.
		/// </summary>
		void RemovePins(IList oldItems)
		{
			// OfType skips items that are not view-model pins. For each item, only the first
			// BindablePin that matches is removed, and an item with no match is ignored.
			foreach (NodeV2.ViewModels.Maps.Pin viewModelPin in oldItems.OfType<NodeV2.ViewModels.Maps.Pin>())
			{
				BindablePin pin = pins.FirstOrDefault(p => ReferenceEquals(p.ModelPin, viewModelPin));
				if (pin != null)
				{
					pins.Remove(pin);
				}
			}
		}

		/// <summary>
		/// A null list is ignored. Each item is cast directly, so an item that is not a view-model
		/// pin throws here, unlike the OfType filter used for the initial copy.
		/// </summary>
		void AddPins(IList newItems)
		{
			if (newItems != null)
			{
				foreach (object item in newItems)
				{
					BindablePin bindablePin = CreateViewPinFromViewModelPin((NodeV2.ViewModels.Maps.Pin)item);
					pins.Add(bindablePin);
				}
			}
		}

		/// <summary>
		/// Copies the display fields once, so later changes to the view-model pin do not reach
		/// these fields. PinType is converted by its numeric value, so the two enums must keep
		/// matching values.
		/// </summary>
		BindablePin CreateViewPinFromViewModelPin(NodeV2.ViewModels.Maps.Pin pin)
		{
			var bindablePin = new BindablePin
			{
				Address = pin.Address,
				Label = pin.Label,
				Position = new Xamarin.Forms.Maps.Position(pin.Position.Latitude, pin.Position.Longitude),
				Type = (Xamarin.Forms.Maps.PinType)pin.Type
			};
			bindablePin.ModelPin = pin;
			return bindablePin;
		}
	}
}
