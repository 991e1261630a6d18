/*
 * Every save and open member throws NotSupportedException, so a caller gets an immediate exception
 * instead of a FileOperationResult.
 */
using System;
using Jalbeno.Core.Services;

namespace Jalbeno.WCF.Common
{
    public class NoOpFileService : IFileService
    {
        /// <summary>
        /// The call fails before any argument, default or not, is used.
        /// </summary>
        public FileOperationResult SaveAs(string fileName, FileOperationHandler operationHandler, FileErrorAction fileErrorAction, string dialogFilter, bool ensureFileHasFilterExtension = true,
            int filterIndex = 0)
        {
            throw new NotSupportedException();
        }

        public FileOperationResult Save(string fileName, FileOperationHandler operationHandler, FileErrorAction fileErrorAction)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Both Open overloads fail the same way, with or without a file name.
        /// </summary>
        public FileOperationResult Open(FileOperationHandler operationHandler, FileErrorAction fileErrorAction, string dialogFilter)
        {
            throw new NotSupportedException();
        }

        public FileOperationResult Open(string fileName, FileOperationHandler operationHandler, FileErrorAction fileErrorAction, string dialogFilter)
        {
            throw new NotSupportedException();
        }
    }
}
