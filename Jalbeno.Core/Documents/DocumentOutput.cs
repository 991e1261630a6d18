using Jalbeno.Core.InversionOfControl;
using Jalbeno.Framework.Aspose.Word.TsDocumentExporter;
using Jalbeno.Framework.Document;
using Jalbeno.Framework.Tools.ts_FileTools;

namespace Jalbeno.Core.Documents
{
    /// <summary>
    /// The document formats of an office suite and the exporters that write them.
    /// </summary>
    public interface IDocumentCompatibilityMode
    {
        string GetDefaultDocumentExtension(FileFormat fileFormat);

        ITsDocumentExporter GetExporter(FileFormat fileFormat, string extension);
    }

    /// <summary>
    /// Base of the compatibility modes: each format is exported as PDF, the only writer here.
    /// </summary>
    public abstract class DocumentCompatibilityMode : IDocumentCompatibilityMode
    {
        protected abstract string WordTemplateExtension { get; }

        public string GetDefaultDocumentExtension(FileFormat fileFormat) => fileFormat == FileFormat.Html ? ".html" : WordTemplateExtension;

        public ITsDocumentExporter GetExporter(FileFormat fileFormat, string extension) => new TsDocumentToAsposeWordsPdfExporter();
    }

    public class Office97To2003CompatibilityMode : DocumentCompatibilityMode
    {
        protected override string WordTemplateExtension => ".dot";
    }

    public class Office2007To2013CompatibilityMode : DocumentCompatibilityMode
    {
        protected override string WordTemplateExtension => ".dotx";
    }

    public class OpenOfficeCompatibilityMode : DocumentCompatibilityMode
    {
        protected override string WordTemplateExtension => ".ott";
    }

    public interface IDocumentOutputService
    {
        IDocumentCompatibilityMode GetCurrentCompatibilityMode();
    }

    /// <summary>
    /// Gives the compatibility mode documents are made in (Office 2007 to 2013).
    /// </summary>
    public class DocumentOutputService : IDocumentOutputService
    {
        public IDocumentCompatibilityMode GetCurrentCompatibilityMode() =>
            Dependency.Resolve<IDocumentCompatibilityMode>(nameof(Office2007To2013CompatibilityMode));
    }
}
