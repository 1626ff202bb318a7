/*
 * Closes a bound Popup when the left mouse button goes down on the application's main window while
 * the pointer is outside that popup. The click handler is hooked onto the main window when the
 * associated popup raises Loaded, and it is removed on detach.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Brireria.UI.Common.Converters;

public class PopupCloseBehavior : Behavior<Popup>
{
    /// <summary>
    /// The popup to close is this separately bound property, not the associated object; while it is
    /// unset, clicks do nothing.
    /// </summary>
    public static readonly DependencyProperty PopupProperty = DependencyProperty.Register(
        nameof(Popup),
        typeof(Popup),
        typeof(PopupCloseBehavior),
        new PropertyMetadata(null));

    public Popup Popup
    {
        get => (Popup)GetValue(PopupProperty);
        set => SetValue(PopupProperty, value);
    }

    protected override void OnAttached()
    {
        base.OnAttached();
        AssociatedObject.Loaded += AssociatedObject_Loaded;

    }

    private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
    {
        Application.Current.MainWindow.MouseLeftButtonDown += MainWindow_MouseLeftButtonDown;
    }

    private void MainWindow_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        if (Popup != null && Popup.IsOpen)
        {
            // A click inside the popup keeps it open, because IsMouseOver is read at the moment of
            // the click.
            if (!Popup.IsMouseOver)
            {
                Popup.IsOpen = false;
            }
        }
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
        AssociatedObject.Loaded -= AssociatedObject_Loaded;
        // Unhooks from the main window so clicks stop closing the popup once the behavior is
        // detached.
        Application.Current.MainWindow.MouseLeftButtonDown -= MainWindow_MouseLeftButtonDown;
    }
}
