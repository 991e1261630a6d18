/*
 * Builds file metadata for an exporter's output, with a MIME type looked up from the renamed file.
 */
using System.IO;
using System.Web;
using Jalbeno.Framework.Document;
using Jalbeno.WCF.Common.Contracts.DataContracts;

namespace Jalbeno.WCF.Common;

public static class TsDocumentExporterExtensions
{
    public static FileMetaData GetFileMetaData(this ITsDocumentExporter exporter, string fileName)
    {
        // Replaces any existing extension, so report.txt with extension .pdf becomes report.pdf.
        fileName = Path.ChangeExtension(fileName, exporter.FileExtension);

        return new FileMetaData
        {
            FileName = fileName,
            FileType = MimeMapping.GetMimeMapping(fileName)
        };
    }
}
