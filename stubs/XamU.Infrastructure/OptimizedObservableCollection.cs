// Stands in for XamarinUniversity.Infrastructure.OptimizedObservableCollection<T> (XamU.Infrastructure package):
// an ObservableCollection whose changes can be batched into one Reset.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace XamarinUniversity.Infrastructure
{
    public class OptimizedObservableCollection<T> : ObservableCollection<T>
    {
        private bool _massUpdate;

        public OptimizedObservableCollection()
        {
        }

        public OptimizedObservableCollection(IEnumerable<T> items) : base(items)
        {
        }

        /// <summary>Holds back change events until the returned object is disposed, then raises one Reset.</summary>
        public IDisposable BeginMassUpdate()
        {
            _massUpdate = true;
            return new MassUpdate(this);
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_massUpdate)
            {
                base.OnCollectionChanged(e);
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (!_massUpdate)
            {
                base.OnPropertyChanged(e);
            }
        }

        private class MassUpdate : IDisposable
        {
            private readonly OptimizedObservableCollection<T> _owner;

            public MassUpdate(OptimizedObservableCollection<T> owner)
            {
                _owner = owner;
            }

            public void Dispose()
            {
                _owner._massUpdate = false;
                _owner.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
                _owner.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                _owner.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }
    }
}
