// Stand-in for the UIControls search box, which no registry serves: a TextBox that raises Search
// when Enter is pressed.
namespace UIControls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public class SearchTextBox : TextBox
    {
        public static readonly RoutedEvent SearchEvent = EventManager.RegisterRoutedEvent(
            "Search", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SearchTextBox));

        public event RoutedEventHandler Search
        {
            add { AddHandler(SearchEvent, value); }
            remove { RemoveHandler(SearchEvent, value); }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                RaiseEvent(new RoutedEventArgs(SearchEvent));
            }
            base.OnKeyDown(e);
        }
    }
}
