// Stands in for XamarinUniversity.Infrastructure.SimpleViewModel (XamU.Infrastructure package): a view model base
// that raises PropertyChanged.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace XamarinUniversity.Infrastructure
{
    public class SimpleViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>An empty name tells bindings that every property may have changed.</summary>
        protected void RaiseAllPropertiesChanged()
        {
            RaisePropertyChanged(string.Empty);
        }

        protected bool SetPropertyValue<T>(ref T storageField, T newValue, [CallerMemberName] string propertyName = "")
        {
            if (Equals(storageField, newValue))
            {
                return false;
            }

            storageField = newValue;
            RaisePropertyChanged(propertyName);
            return true;
        }
    }
}
