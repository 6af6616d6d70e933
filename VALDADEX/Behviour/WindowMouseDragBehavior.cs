/*
 * Lets the user drag the window that holds the attached element by pressing the left mouse button
 * on that element. The window is looked up once, when the element first loads, and then kept.
 * Before that, or if the lookup fails, presses do nothing.
 */
using Microsoft.Xaml.Behaviors;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VALDADEX.Behviour
{
    public class WindowMouseDragBehavior : Behavior<FrameworkElement>
    {
        private Window targetWindow;

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;

            // The window is found on Loaded because before then the element may not yet sit inside
            // a window.
            AssociatedObject.Loaded += OnLoaded;
        }
        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first makes the lookup run only once, even if the element loads again
            // later.
            AssociatedObject.Loaded -= OnLoaded;

            try
            {
                targetWindow = Window.GetWindow(AssociatedObject);
            }
            catch (Exception ex) 
            {
                Console.WriteLine(ex); 
            }
        }
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so the button state is checked
            // first.
            if (targetWindow != null && e.ButtonState == MouseButtonState.Pressed)
            {
                targetWindow.DragMove();
            }
        }
    }
}
