/*
 * Two file formats, a Word template and HTML, as a plain enum.
 */
namespace Jalbeno.Framework.Tools.ts_FileTools
{
    public enum FileFormat
    {
        WordDotx,
        Html
    }
}
