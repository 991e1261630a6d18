// Stand-in for the PDF renderer behind TsDocumentToAsposeWordsPdfExporter (the Aspose.Words library is not
// used here): writes the given lines of text as a plain PDF (Helvetica, A4, 60 lines a page), so that a PDF
// reader or pdftotext reads the text back.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Jalbeno.Stubs.Pdf
{
    public static class PdfRenderer
    {
        private const int LinesPerPage = 60;

        public static void Write(IEnumerable<string> lines, Stream stream)
        {
            var pages = lines.SelectMany(l => l.Replace("\r", "").Split('\n'))
                .Select((line, index) => new { line, index })
                .GroupBy(x => x.index / LinesPerPage, x => x.line)
                .Select(g => g.ToList())
                .DefaultIfEmpty(new List<string>())
                .ToList();

            // Objects: 1 catalog, 2 page tree, 3 font, then a page and its content stream for each page.
            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [" + string.Join(" ", pages.Select((p, i) => $"{4 + 2 * i} 0 R")) + $"] /Count {pages.Count} >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>"
            };
            foreach (var page in pages)
            {
                var content = new StringBuilder("BT /F1 10 Tf 12 TL 40 800 Td\n");
                foreach (var line in page)
                {
                    content.Append('(').Append(Escape(line)).Append(") Tj T*\n");
                }

                content.Append("ET");
                objects.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents {objects.Count + 2} 0 R >>");
                objects.Add($"<< /Length {Latin1.GetByteCount(content.ToString())} >>\nstream\n{content}\nendstream");
            }

            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (var i = 0; i < objects.Count; i++)
            {
                offsets.Add(Latin1.GetByteCount(pdf.ToString()));
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }

            var xref = Latin1.GetByteCount(pdf.ToString());
            pdf.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
            offsets.ForEach(o => pdf.Append($"{o:D10} 00000 n \n"));
            pdf.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");

            var bytes = Latin1.GetBytes(pdf.ToString());
            stream.Write(bytes, 0, bytes.Length);
        }

        private static Encoding Latin1 => Encoding.GetEncoding("iso-8859-1");

        private static string Escape(string text) => text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)").Replace("\t", "    ");
    }
}
