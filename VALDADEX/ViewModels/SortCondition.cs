/*
 * Holds one sort rule, a property name and a direction, and raises change notifications through
 * Prism's BindableBase so bound views update.
 */
using Prism.Mvvm;
using System.ComponentModel;

namespace VALDADEX.ViewModels
{
    public class SortCondition : BindableBase
    {
        private string _propertyName;
        private ListSortDirection _direction;

        public string PropertyName
        {
            get { return _propertyName; }
            // SetProperty raises PropertyChanged only when the new value differs from the stored
            // one.
            set { SetProperty(ref _propertyName, value); }
        }

        public ListSortDirection Direction
        {
            get { return _direction; }
            set { SetProperty(ref _direction, value); }
        }

        public SortCondition()
        {
        }
    }
}
