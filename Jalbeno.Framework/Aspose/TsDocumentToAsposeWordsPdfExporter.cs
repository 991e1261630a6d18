using System.IO;
using System.Linq;
using Jalbeno.Framework.Document;
using Jalbeno.Stubs.Pdf;

namespace Jalbeno.Framework.Aspose.Word.TsDocumentExporter
{
    /// <summary>
    /// Writes a document as PDF. The renderer is the stand-in of stubs/PdfRenderer.cs.
    /// </summary>
    public class TsDocumentToAsposeWordsPdfExporter : ITsDocumentExporter
    {
        public string FileExtension => ".pdf";

        public void Save(TsDocument document, Stream stream)
        {
            PdfRenderer.Write(new[] { document.Title }.Concat(document.Paragraphs).Where(l => l != null), stream);
        }
    }
}
