// Stands in for Xamarin.Plugin.Calendar.Models.EventCollection (Xamarin.Plugin.Calendar package): the events of
// each day, which tells the calendar when it is changed after binding.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Xamarin.Plugin.Calendar.Models
{
    public class EventCollection : Dictionary<DateTime, ICollection>
    {
        internal event EventHandler CollectionChanged;

        public new void Add(DateTime date, ICollection events)
        {
            base.Add(date, events);
            CollectionChanged?.Invoke(this, EventArgs.Empty);
        }

        public new void Clear()
        {
            base.Clear();
            CollectionChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
