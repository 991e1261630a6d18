/*
 * IShell implementation with no user interface: window and exit requests do nothing and report
 * false, and event subscriptions are discarded.
 */
using Jalbeno.Core;
using Jalbeno.Core.Interfaces;
using System;

namespace Jalbeno.WCF.Common
{
    public class NoOpShell : IShell
    {
        public void ReLoadMainWindow()
        {
        }

        public bool CloseMainWindow()
        {
            return false;
        }

        public void ShowMainWindow()
        {
        }

        public bool ExitApplication()
        {
            return false;
        }

        /// <summary>
        /// Each read returns a new NoOpMainWindows instance, so two reads never yield the same
        /// object.
        /// </summary>
        public IMainWindow MainWindow => new NoOpMainWindows();

        public bool IsApplicationExiting => false;

        public event EventHandler MainWindowShown
        {
            add
            {
            }

            remove
            {
            }
        }

        public event EventHandler MainWindowClosed
        {
            add
            {
            }

            remove
            {
            }
        }
    }
}
