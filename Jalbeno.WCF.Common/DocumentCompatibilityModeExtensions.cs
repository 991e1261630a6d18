/*
 * Picks the exporter that turns a document into PDF for a given print format.
 */
using Jalbeno.WCF.Common.Contracts.DataContracts;
using Jalbeno.Core.Documents;
using Jalbeno.Framework.Aspose.Word.TsDocumentExporter;
using Jalbeno.Framework.Document;
using Jalbeno.Framework.Tools.ts_FileTools;

namespace Jalbeno.WCF.Common
{
    public static class DocumentCompatibilityModeExtensions
    {
        public static ITsDocumentExporter GetTsDocumentExporter(this IDocumentCompatibilityMode documentCompatibilityMode, PrintFileFormat format)
        {
            ITsDocumentExporter result = null;

            // PdfExportWord asks the compatibility mode for its Word template exporter, and
            // PdfExportHtml asks for its HTML exporter, each with that format's default extension.
            // Other formats pick nothing here.
            switch (format)
            {
                case PrintFileFormat.PdfExportWord:
                {
                    var extension = documentCompatibilityMode.GetDefaultDocumentExtension(FileFormat.WordDotx);
                    result = documentCompatibilityMode.GetExporter(FileFormat.WordDotx, extension);
                }
                    break;
                case PrintFileFormat.PdfExportHtml:
                {
                    var extension = documentCompatibilityMode.GetDefaultDocumentExtension(FileFormat.Html);
                    result = documentCompatibilityMode.GetExporter(FileFormat.Html, extension);
                }
                    break;
            }

            // When no case matched or the mode returned null, the Aspose Words PDF exporter is
            // used, so the result is never null.
            return result ?? new TsDocumentToAsposeWordsPdfExporter();
        }
    }
}
