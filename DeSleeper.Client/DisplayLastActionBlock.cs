using System.Windows;
using System.Windows.Controls;

namespace DeSleeper.Client
{
    /// <summary>
    /// The pages' message line: 006's control of the same name, for this program's LastActionState.
    /// </summary>
    public class DisplayLastActionBlock : TextBlock
    {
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
