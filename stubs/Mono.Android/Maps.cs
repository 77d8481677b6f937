// Stands in for Android.Gms.Maps of the Google Play services maps library: the map, its marker-drag listener and
// markers. Nothing is drawn.
namespace Android.Gms.Maps
{
    using Android.Gms.Maps.Model;

    public class GoogleMap : Java.Lang.Object
    {
        IOnMarkerDragListener _markerDragListener;

        public void SetOnMarkerDragListener(IOnMarkerDragListener listener)
        {
            // The listener is only stored and never called in this stub; a real map calls it as
            // the user drags a marker.
            _markerDragListener = listener;
        }

        public interface IOnMarkerDragListener
        {
            void OnMarkerDrag(Marker marker);

            void OnMarkerDragEnd(Marker marker);

            void OnMarkerDragStart(Marker marker);
        }
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public class Marker : Java.Lang.Object
    {
        public string Title { get; set; }

        public LatLng Position { get; set; }
    }

    public class MarkerOptions : Java.Lang.Object
    {
        LatLng _position;
        string _title;
        bool _draggable;

        public MarkerOptions SetPosition(LatLng position)
        {
            _position = position;
            return this;
        }

        public MarkerOptions SetTitle(string title)
        {
            _title = title;
            return this;
        }

        public MarkerOptions Draggable(bool draggable)
        {
            _draggable = draggable;
            return this;
        }
    }
}
