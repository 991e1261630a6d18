/*
 * Builds ServiceException data contracts from a message or from an exception, and marks whether
 * the error is critical.
 */
using Jalbeno.WCF.Common.Contracts.DataContracts;
using System;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using Jalbeno.Framework.Annotations;

namespace Jalbeno.WCF.Common
{
    /// <summary>
    /// Exception management that emulates the new Exception Handling Application Block
    /// </summary>
    [SuppressMessage("ReSharper", "UnusedParameter.Global")]
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public static class ExceptionManager
    {
        public static ServiceException HandleException(string message)
        {
            // A message without a flag is treated as non-critical.
            return HandleException(message, false);
        }

        public static ServiceException HandleException(string message, bool isCritical)
        {
            return new ServiceException
                   {
                       Message = message, IsCritical = isCritical
                   };
        }

        public static ServiceException HandleException(Exception ex)
        {
            return new ServiceException
                   {
                       Message = ex.Message, IsCritical = IsCritical(ex)
                   };
        }

        /// <summary>
        /// Every exception counts as critical except a SqlException whose number is above 50000,
        /// the range SQL Server uses for user-defined messages. Example: 547 gives true, 50001
        /// gives false, and 50000 itself gives true.
        /// </summary>
        private static bool IsCritical(Exception ex)
        {
            bool result = true;
            if (ex is SqlException sqlEx)
            {
                result = sqlEx.Number <= 50000;
            }
            return result;
        }
    }

}
