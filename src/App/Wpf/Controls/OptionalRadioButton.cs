/*
 * A radio button that can be unchecked by clicking it again, so its group may end with no
 * selection.
 */
using System.Windows.Controls;

namespace Plugin.App.Wpf.Controls
{
    public class OptionalRadioButton : RadioButton
    {
        protected override void OnClick()
        {
            // Read the state before base.OnClick, because the base click checks the button; only a
            // button that was already checked gets reset to unchecked.
            bool? isChecked = IsChecked;
            base.OnClick();
            if (isChecked == true)
            {
                IsChecked = false;
            }
        }
    }
}
