/*
 * SetProperty forwards to SimpleViewModel.SetPropertyValue, and [CallerMemberName] fills in the
 * name of the calling property when called from a setter.
 */
using System.Runtime.CompilerServices;
using XamarinUniversity.Infrastructure;

namespace NodeV2.ViewModels
{
    public class ViewModelBase : SimpleViewModel
    {
        protected bool SetProperty<T>(ref T storageField, T newValue, [CallerMemberName]string propertyName = "")
        {
            return base.SetPropertyValue(ref storageField, newValue, propertyName);
        }
    }
}
