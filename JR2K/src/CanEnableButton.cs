using System.Windows;
using System.Windows.Controls;

namespace ACR.JR2K
{
    /// <summary>
    /// A button that keeps its own IsEnabled when its parent is disabled, so one action stays
    /// available inside a disabled group.
    /// </summary>
    public class CanEnableButton : Button
    {
        static CanEnableButton()
        {
            IsEnabledProperty.OverrideMetadata(typeof(CanEnableButton),
                new UIPropertyMetadata(true, null, (d, baseValue) => baseValue));
        }
    }
}
