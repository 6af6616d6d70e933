/*
 * Freezable that holds any object in its Request dependency property so XAML can bind to that
 * value through a resource; CreateInstanceCore returns the same type, as Freezable requires.
 */
using System.Windows;

namespace VALDADEX
{
    public class BindingProxy : Freezable
    {
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }

        public static readonly DependencyProperty RequestProperty =
            DependencyProperty.Register("Request", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));

        public object Request
        {
            get { return GetValue(RequestProperty); }
            set { SetValue(RequestProperty, value); }
        }
    }
}
