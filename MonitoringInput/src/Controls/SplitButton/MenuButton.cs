/*
 * Split button variant whose clicks anywhere only request the drop-down menu, never raising the
 * base click, styled under its own key.
 */
using System.Windows;
using System.Windows.Controls;

namespace Controls.SplitButton
{
    public class MenuButton : SplitButton
    {
        public MenuButton()
            : base()
        {
            DefaultStyleKey = typeof(MenuButton);
        }

        /// <summary>
        /// OnClick
        /// </summary>
        protected override void OnClick()
        {
            OpenButtonMenu();
        }
    }
}
