using Jalbeno.Core.Interfaces;
using System;

namespace Jalbeno.WCF.Common
{
    /// <summary>
    /// Main Window of the IShell
    /// </summary>
    public class NoOpMainWindows : IMainWindow
    {
        /// <summary>
        /// Called to fully initialize the form. Should be called once during the main form loaded event.
        /// </summary>
        public void InitializeForm()
        {
        }

        /// <summary>
        /// Reset UI latout for the form with default values    
        /// </summary>
        public void ResetForm()
        {
        }

        /// <summary>
        /// Tries to close the window.
        /// </summary>
        /// <returns></returns>
        public bool Close()
        {
            // Reports that nothing was closed.
            return false;
        }

        /// <summary>
        /// Show the main window
        /// </summary>
        public void Show()
        {
            return;
        }

        /// <summary>
        /// The main window's title
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Return the handle for the main window
        /// </summary>
        public IntPtr Handle
        {
            // No native window exists, so the handle is always IntPtr.Zero.
            get { return IntPtr.Zero; }
        }

        /// <summary>
        /// This event fires after the window had been shown for the first time.
        /// </summary>
        public event EventHandler WindowShown
        {
            // Subscriptions are discarded, so WindowShown handlers never run.
            add
            {
                return;
            }
            remove
            {
                return;
            }
        }

        /// <summary>
        /// This event fires when the window is closing
        /// </summary>
        public event System.ComponentModel.CancelEventHandler WindowClosing
        {
            // WindowClosing is never raised, so no handler can cancel a close.
            add
            {
                return;
            }
            remove
            {
                return;
            }
        }

        /// <summary>
        /// This event fires after the window has closed
        /// </summary>
        public event EventHandler WindowClosed
        {
            // Subscriptions are discarded, so WindowClosed never reaches a handler.
            add
            {
                return;
            }

            remove
            {
                return;
            }
        }
    }
}
