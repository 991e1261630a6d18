using System.Collections.Generic;
using System.IO;

namespace Jalbeno.Framework.Document
{
    /// <summary>
    /// A printable document: a title and its paragraphs of text.
    /// </summary>
    public class TsDocument
    {
        public string Title { get; set; }

        public List<string> Paragraphs { get; } = new List<string>();
    }

    public interface ITsDocumentExporter
    {
        /// <summary>
        /// The extension of the files this exporter writes, with its dot.
        /// </summary>
        string FileExtension { get; }

        void Save(TsDocument document, Stream stream);
    }
}
