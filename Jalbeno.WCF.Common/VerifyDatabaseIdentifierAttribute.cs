/*
 * Marker attribute that can be applied only to classes and carries no data.
 */
using System;

namespace Jalbeno.WCF.Common
{
    [AttributeUsage(AttributeTargets.Class)]
    public class VerifyDatabaseIdentifierAttribute : Attribute
    {
    }
}
