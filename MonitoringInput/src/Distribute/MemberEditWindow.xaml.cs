/*
 * Window for editing a member that moves keyboard focus to the name box the first time its content
 * is rendered. The handler unsubscribes itself, so later renders leave focus alone. ViewModel
 * exposes the DataContext with a type cast.
 */
#region

using System;
using System.Windows;
using System.Windows.Controls;

#endregion

namespace MonitoringInput.Distribute
{
    /// <summary>
    /// Interaction logic for MemberEditWindow.xaml
    /// </summary>
    public partial class MemberEditWindow : Window
    {
        #region Свойства

        public MemberEditViewModel ViewModel
        {
            get { return DataContext as MemberEditViewModel; }
            set { DataContext = value; }
        }

        #endregion

        #region Конструктор

        public MemberEditWindow()
        {
            // The handler is attached before InitializeComponent, so it is already in place for
            // the first render.
            this.ContentRendered += new EventHandler(MemberEditWindow_ContentRendered);
            InitializeComponent();
        }

        private void MemberEditWindow_ContentRendered(object sender, EventArgs e)
        {
            this.ContentRendered -= new EventHandler(MemberEditWindow_ContentRendered);
            tbName.Focus();
        }
        #endregion
    }
}
