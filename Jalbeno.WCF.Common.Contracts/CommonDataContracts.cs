/*
 * WCF data contracts shared by services: a fault detail, a success-or-message result, file
 * metadata, a print-format enum, and a season with its period.
 */
using System;
using System.Runtime.Serialization;

namespace Jalbeno.WCF.Common.Contracts.DataContracts
{
    /// <summary>
    /// The detail of a service's fault.
    /// </summary>
    [DataContract]
    public class ServiceException
    {
        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public bool IsCritical { get; set; }
    }

    [DataContract]
    public class OperationResult
    {
        [DataMember]
        public bool Success { get; set; }

        [DataMember]
        public string Message { get; set; }

        /// <summary>
        /// Message stays null on success.
        /// </summary>
        public static OperationResult Succeeded() => new OperationResult { Success = true };

        /// <summary>
        /// Success is left at its default, false.
        /// </summary>
        public static OperationResult Failed(string message) => new OperationResult { Message = message };
    }

    [DataContract]
    public class FileMetaData
    {
        [DataMember]
        public string FileName { get; set; }

        /// <summary>
        /// The MIME type.
        /// </summary>
        [DataMember]
        public string FileType { get; set; }
    }

    [DataContract]
    public class CreateFileResultMetaData
    {
        [DataMember]
        public FileMetaData FileMetaData { get; set; }

        [DataMember]
        public OperationResult OperationResult { get; set; }
    }

    /// <summary>
    /// [EnumMember] on each value makes the members travel by name, so renaming one breaks callers
    /// while reordering does not.
    /// </summary>
    [DataContract]
    public enum PrintFileFormat
    {
        [EnumMember] PDF,
        [EnumMember] PdfExportWord,
        [EnumMember] PdfExportHtml
    }

    [DataContract]
    public class Period
    {
        [DataMember]
        public DateTime Start { get; set; }

        [DataMember]
        public DateTime End { get; set; }
    }

    [DataContract]
    public class Season
    {
        [DataMember]
        public int SeasonId { get; set; }

        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// The season's dates are the nested Period, which may be null.
        /// </summary>
        [DataMember]
        public Period Period { get; set; }
    }
}
