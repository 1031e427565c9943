using System;
using System.Windows;
using MahApps.Metro.Controls;

namespace BelbeTra.VendingMachines.Tagging.UI.Controls
{
    public class BaseWindow : MetroWindow
    {
        /// <summary>
        /// When true, closing this window shuts the application down.
        /// </summary>
        public bool ShutdownOnClose { get; set; }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (ShutdownOnClose)
                Application.Current.Shutdown();
        }
    }
}
