using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jalbeno.DataClasses.Connection;

namespace Jalbeno.DataClasses.Global
{
    /// <summary>
    /// A row that records when it was created and when it was last changed.
    /// </summary>
    public interface ts_IDataChangeTimes
    {
        DateTime CreateAt { get; set; }

        DateTime LastModified { get; set; }
    }

    /// <summary>
    /// The kind of an attachment's file, told by its file name's extension.
    /// </summary>
    public enum ts_AttachmentType
    {
        Other = 0,
        Image = 1,
        Document = 2,
        Audio = 3,
        Video = 4
    }

    /// <summary>
    /// A stored file. The attachment services keep its content on disk and tie it to its parent through a link
    /// row of their own.
    /// </summary>
    public partial class ts_DataAttachment : ts_DataClass, ts_IDataChangeTimes
    {
        private static readonly Dictionary<string, ts_AttachmentType> TypesByExtension = new Dictionary<string, ts_AttachmentType>
        {
            { ".png", ts_AttachmentType.Image }, { ".jpg", ts_AttachmentType.Image }, { ".jpeg", ts_AttachmentType.Image },
            { ".gif", ts_AttachmentType.Image }, { ".bmp", ts_AttachmentType.Image }, { ".tif", ts_AttachmentType.Image },
            { ".pdf", ts_AttachmentType.Document }, { ".doc", ts_AttachmentType.Document }, { ".docx", ts_AttachmentType.Document },
            { ".odt", ts_AttachmentType.Document }, { ".txt", ts_AttachmentType.Document },
            { ".mp3", ts_AttachmentType.Audio }, { ".wav", ts_AttachmentType.Audio }, { ".ogg", ts_AttachmentType.Audio },
            { ".mp4", ts_AttachmentType.Video }, { ".avi", ts_AttachmentType.Video }, { ".mov", ts_AttachmentType.Video }
        };

        public int AttachmentId { get; set; }
        public string AttachmentName { get; set; }
        public string OriginalFileName { get; set; }
        public long FileLength { get; set; }
        public ts_AttachmentType AttachmentType { get; set; }
        public DateTime CreateAt { get; set; }
        public DateTime LastModified { get; set; }

        /// <summary>
        /// The kind of file a file name tells.
        /// </summary>
        public static ts_AttachmentType GetAttachmentType(string fileName)
        {
            return TypesByExtension.TryGetValue(Path.GetExtension(fileName ?? "").ToLowerInvariant(), out var type) ? type : ts_AttachmentType.Other;
        }
    }

    public partial class ts_DataAttachment_C : ts_DataCollection<ts_DataAttachment>
    {
        public ts_DataAttachment_C(TsDBA connection, IEnumerable<int> attachmentIds) : base(connection)
        {
            LoadByKeys(attachmentIds);
        }
    }
}
