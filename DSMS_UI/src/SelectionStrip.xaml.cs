/*
 * A window shown with the given owner, which WPF keeps above that owner; releasing Escape over its
 * grid closes it. The remaining handler and methods do nothing beyond logging a line or returning
 * true.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Input;

using DSMS_Conf;


namespace DSMS_UI
{
    /// <summary>
    /// Interaction logic for SelectionStrip.xaml
    /// </summary>
    public partial class SelectionStrip : System.Windows.Window
    {
       public SelectionStrip( System.Windows.Window owner)
        {
            Owner = owner;
            InitializeComponent();
        }

        #region LevelMenu Items
        private void Grid_KeyUp_1(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
                Close();
        }

        #endregion


        private void Window_SourceInitialized_1(object sender, EventArgs e)
        {
        }

        private void ControlLoadCallback()
        {
            System.Console.WriteLine("Control Loaded");
        }

        /// <summary>
        /// Always returns true without building any list.
        /// </summary>
        public bool AddImageList()
        {
            bool bRet =true;

            return bRet;
        }

    }
}
