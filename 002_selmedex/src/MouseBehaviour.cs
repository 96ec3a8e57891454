/*
 * Lets XAML bind an ICommand to an element's mouse-down event through the attached
 * MouseDownCommand property. Setting the property calls MouseDownCommandChanged, which subscribes
 * MouseDownEventMethod to that element's MouseDown event.
 */
using System.Windows;
using System.Windows.Input;

namespace Selmedex
{
    public class MouseBehaviour
    {
        public static readonly DependencyProperty MouseDownCommandProperty =
            DependencyProperty.RegisterAttached("MouseDownCommand",
            typeof(ICommand), typeof(MouseBehaviour),
            new FrameworkPropertyMetadata(MouseDownCommandChanged));

        public static void SetMouseDownCommand(UIElement element, ICommand value)
        {
            element.SetValue(MouseDownCommandProperty, value);
        }
        public static ICommand GetMouseDownCommand(UIElement element)
        {
            return (ICommand)element.GetValue(MouseDownCommandProperty);
        }

        private static void MouseDownCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as FrameworkElement;
            element.MouseDown += MouseDownEventMethod;
        }

        private static void MouseDownEventMethod(object sender, MouseButtonEventArgs e)
        {
            var element = sender as FrameworkElement;
            // The command is read when the event fires, so a later rebinding takes effect. It
            // receives the MouseButtonEventArgs as its parameter, and CanExecute is not checked.
            var command = GetMouseDownCommand(element);
            if (command != null)
                command.Execute(e);
        }
    }
}
