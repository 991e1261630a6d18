// Interfaces that Jalbeno.WCF.Common implements with no-op classes, as those classes declare them.
using System;
using System.ComponentModel;
using Jalbeno.Core.Interfaces;
using Jalbeno.DataClasses.Dispo;
using Jalbeno.Framework;

namespace Jalbeno.Core
{
    /// <summary>
    /// Members for the application shell: reloading, showing and closing the main window, exiting,
    /// and events for when the window is shown or closed.
    /// </summary>
    public interface IShell
    {
        void ReLoadMainWindow();
        bool CloseMainWindow();
        void ShowMainWindow();
        bool ExitApplication();
        IMainWindow MainWindow { get; }
        bool IsApplicationExiting { get; }
        event EventHandler MainWindowShown;
        event EventHandler MainWindowClosed;
    }
}

namespace Jalbeno.Core.Interfaces
{
    /// <summary>
    /// Members of the main window that IShell hands out through its MainWindow property.
    /// </summary>
    public interface IMainWindow
    {
        void InitializeForm();
        void ResetForm();
        bool Close();
        void Show();
        string Title { get; set; }
        IntPtr Handle { get; }
        event EventHandler WindowShown;
        /// <summary>
        /// Handlers receive a CancelEventArgs and may set its Cancel to true, while WindowClosed is
        /// a plain EventHandler that offers no such choice.
        /// </summary>
        event CancelEventHandler WindowClosing;
        event EventHandler WindowClosed;
    }

    /// <summary>
    /// Outcome of an activity operation; only ActivityChanges and Error are settable, so they can
    /// be attached after the result is built.
    /// </summary>
    public interface IActivityOperationResult
    {
        bool Success { get; }
        string Message { get; }
        bool CanceledByUser { get; }
        ActivityChanges ActivityChanges { get; set; }
        Exception Error { get; set; }
    }

    /// <summary>
    /// Declares no members, so an instance carries no data beyond its identity.
    /// </summary>
    public class ActivityChanges
    {
    }
}

namespace Jalbeno.Core.Services
{
    public interface IFileService
    {
        /// <summary>
        /// Omitted optional arguments mean ensureFileHasFilterExtension true and filterIndex 0;
        /// Save takes no dialog filter and the first Open overload takes no file name.
        /// </summary>
        FileOperationResult SaveAs(string fileName, FileOperationHandler operationHandler, FileErrorAction fileErrorAction, string dialogFilter, bool ensureFileHasFilterExtension = true, int filterIndex = 0);
        FileOperationResult Save(string fileName, FileOperationHandler operationHandler, FileErrorAction fileErrorAction);
        FileOperationResult Open(FileOperationHandler operationHandler, FileErrorAction fileErrorAction, string dialogFilter);
        FileOperationResult Open(string fileName, FileOperationHandler operationHandler, FileErrorAction fileErrorAction, string dialogFilter);
    }

    /// <summary>
    /// Values count up from zero in declared order, so an unset result is Succeeded.
    /// </summary>
    public enum FileOperationResult
    {
        Succeeded,
        Failed,
        Canceled
    }

    public enum FileErrorAction
    {
        ShowMessage,
        Throw
    }

    public delegate void FileOperationHandler(string fileName);
}

