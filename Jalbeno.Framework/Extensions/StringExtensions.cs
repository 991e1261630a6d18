namespace Jalbeno.Framework.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// The text followed by a space and the addition; the text alone when there is nothing to add.
        /// </summary>
        public static string AddWithSpace(this string text, string addition)
        {
            return string.IsNullOrEmpty(addition) ? text : text + " " + addition;
        }
    }
}
