/*
 * Defines a TextBlock that carries a LastActionState beside its text, so a page can set the
 * message and its state together.
 */
using System.Windows;
using System.Windows.Controls;

namespace WakeOnLanClient
{
    public enum LastActionState
    {
        Error,
        InProgress,
        Ready
    }

    public class DisplayLastActionBlock : TextBlock
    {
        /// <summary>
        /// Registered as a dependency property so XAML can bind or trigger on it; a new block
        /// starts as Ready.
        /// </summary>
        public static readonly DependencyProperty StateProperty =
            DependencyProperty.Register("State",
                                        typeof(LastActionState),
                                        typeof(DisplayLastActionBlock),
                                        new UIPropertyMetadata(LastActionState.Ready));


        public LastActionState State
        {
            get { return (LastActionState)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }
    }
}
