/*
 * Android map renderer that lets the user drag pins and writes each dropped marker's coordinates
 * back to its pin on the shared BindableMap. OnElementChanged keeps the form element, OnMapReady
 * stores the GoogleMap and registers this renderer as its drag listener, and CreateMarker makes
 * every marker draggable.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using NodeV2.Service.Interface;
using NodeV2.Views.CustomControls;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;

namespace NodeV2.Droid.Renderers
{
    public class BindableMapRenderer : MapRenderer, GoogleMap.IOnMarkerDragListener
    {
        private BindableMap _bindableMap;
        private GoogleMap _map;

        #region Constructors

        public BindableMapRenderer(Context context) : base(context)
        {
        }

        #endregion

        #region Event Handlers

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Maps.Map> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                // Detaches the drag listener when the element is replaced, so the old map no
                // longer calls back into this renderer.
                _map?.SetOnMarkerDragListener(null);
            }

            if (e.NewElement != null)
            {
                _bindableMap = (BindableMap) e.NewElement;
            }
        }

        protected override void OnMapReady(GoogleMap map)
        {
            _map = map;
            map.SetOnMarkerDragListener(this);
            base.OnMapReady(map);
        }

        #endregion
        #region IOnMarkerDragListener implementation

        public void OnMarkerDrag(Marker marker)
        {
        }

        public void OnMarkerDragEnd(Marker marker)
        {
            // Pins are matched to markers by label against title, and Single throws unless exactly
            // one pin has that label, so labels must be unique.
            var currentElement = _bindableMap.Pins.Single(p => p.Label == marker.Title);

            currentElement.Position =
                new Xamarin.Forms.Maps.Position(marker.Position.Latitude, marker.Position.Longitude);

            if (currentElement is BindablePin bindablePin)
            {
                // A BindablePin also gets NewPosition set to the same latitude and longitude just
                // written to Position.
                bindablePin.NewPosition = new Position(currentElement.Position.Latitude, currentElement.Position.Longitude);
            }
        }

        public void OnMarkerDragStart(Marker marker)
        {
        }

        #endregion

        protected override MarkerOptions CreateMarker(Xamarin.Forms.Maps.Pin pin)
        {
            var marker = base.CreateMarker(pin);
            marker.Draggable(true);

            return marker;
        }
    }
}
