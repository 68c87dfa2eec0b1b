using System.Windows;

namespace NGSolutionGlobals
{
    /// <summary>
    /// Arguments of NGGlobalActionsRoutedEvents.NGActionRoutedEvent: the action the host performs
    /// and its data (for StartApp, the RSMScanner whose plug-in to open).
    /// </summary>
    public class NGGlobalActionsRoutedEventArgs : RoutedEventArgs
    {
        public GlobalEnumerations.GlobalActions ConfigMenuAction { get; set; }

        public object DataObject { get; set; }
    }

    /// <summary>
    /// Routed events that ask the host program to perform a global action. The event bubbles;
    /// handlers are RoutedEventHandler and get an NGGlobalActionsRoutedEventArgs.
    /// </summary>
    public static class NGGlobalActionsRoutedEvents
    {
        public static readonly RoutedEvent NGActionRoutedEvent = EventManager.RegisterRoutedEvent(
            "NGAction", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NGGlobalActionsRoutedEvents));
    }
}
