/*
 * Fixed activity operation result that always reports success, an empty message and no user
 * cancellation; only the changes and the error can be set.
 */
using System;
using Jalbeno.Core.Interfaces;
using Jalbeno.DataClasses.Dispo;

namespace Jalbeno.WCF.Common
{
    public class EmptyActivityOperationResult : IActivityOperationResult
    {
        public bool Success => true;
        public string Message => string.Empty;
        public bool CanceledByUser => false;
        public ActivityChanges ActivityChanges { get; set; }
        /// <summary>
        /// Success stays true even when Error is assigned, so callers that check only Success will
        /// not see the error.
        /// </summary>
        public Exception Error { get; set; }
    }
}
