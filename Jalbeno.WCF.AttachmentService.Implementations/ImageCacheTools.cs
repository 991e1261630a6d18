/*
 * Stores image files on disk and reads them back, loading a cached file fully into memory or
 * writing a stream to a file in a folder created on demand.
 */
using System;
using System.IO;
using Jalbeno.Framework.Annotations;

namespace Jalbeno.WCF.AttachmentService.Implementations
{
    public static class ImageCacheTools
    {
        [CanBeNull]
        public static MemoryStream? GetImage(string cacheFileName)
        {
            // A missing file returns null instead of throwing.
            if (File.Exists(cacheFileName))
            {
                using var fileStream = new FileStream(cacheFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                var result = new MemoryStream();
                fileStream.CopyTo(result);
                fileStream.Close();
                // Rewound so the caller reads from the start; CopyTo left the position at the end.
                result.Position = 0;
                return result;
            }

            return null;
        }

        public static void CacheImage(string path, string fileName, MemoryStream stream)
        {
            Directory.CreateDirectory(path);
            using var createStream = File.Create(Path.Combine(path, fileName));
            // Copies from the stream's current position, so the caller must rewind it first;
            // File.Create overwrites an existing file.
            stream.CopyTo(createStream);
        }

    }
}
