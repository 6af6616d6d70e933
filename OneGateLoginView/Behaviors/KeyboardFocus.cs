/*
 * Attached property that moves keyboard focus to a chosen target element once the element it is
 * set on has loaded. Setting it to an element adds a Loaded handler on the host, and that handler
 * focuses the target.
 */
using System.Windows;
using System.Windows.Input;

namespace OneGateLoginView.Behaviors
{
    public static class KeyboardFocus
    {
        public static readonly DependencyProperty OnProperty = DependencyProperty.RegisterAttached("On", typeof(FrameworkElement), typeof(KeyboardFocus), new PropertyMetadata(OnSetCallback));

        public static void SetOn(UIElement element, FrameworkElement value) => element.SetValue(OnProperty, value);

        public static FrameworkElement? GetOn(UIElement element) => (FrameworkElement?)element.GetValue(OnProperty);

        private static void OnSetCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // The host is cast to FrameworkElement, so attaching the property to any other kind of
            // object throws here.
            var element = (FrameworkElement)dependencyObject;

            var target = GetOn(element);

            if (target == null)
            {
                return;
            }

            // The target is captured when the value is set, and focus is given only when Loaded
            // fires. A null value adds no handler.
            element.Loaded += (s, e) => Keyboard.Focus(target);
        }
    }
}
