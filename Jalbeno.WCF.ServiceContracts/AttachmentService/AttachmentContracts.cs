using System;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Jalbeno.WCF.AttachmentService.Contracts.DataContracts
{
    /// <summary>
    /// What every attachment tells; each service's attachment adds its ids.
    /// </summary>
    [DataContract]
    public abstract class AttachmentBase
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public DateTime CreatedOn { get; set; }
        [DataMember] public DateTime LastModifiedOn { get; set; }
        [DataMember] public long FileLength { get; set; }
        [DataMember] public string OriginalFileName { get; set; }
    }

    /// <summary>
    /// The kind of an attachment's file (the values of ts_AttachmentType).
    /// </summary>
    public enum AttachmentFileType
    {
        Other = 0,
        Image = 1,
        Document = 2,
        Audio = 3,
        Video = 4
    }

    /// <summary>
    /// Who besides the owner group's users may see a person's attachment.
    /// </summary>
    public enum PublicPermission
    {
        Private = 0,
        PublicReadOnly = 1,
        PublicReadWrite = 2
    }

    /// <summary>
    /// A special use of a person's picture (the values of SpecialUsages; Undefined for none).
    /// </summary>
    public enum SpecialPictureUsage
    {
        Undefined = 0,
        Photo = 1,
        Import = 2
    }
}

namespace Jalbeno.WCF.AttachmentService.Contracts.MessageContracts
{
    /// <summary>
    /// Base of the responses. Success and Message are headers, so that a response may carry a stream as its body.
    /// </summary>
    [MessageContract]
    public class AttachmentResponse
    {
        [MessageHeader] public bool Success { get; set; }
        [MessageHeader] public string Message { get; set; }
    }

    /// <summary>
    /// A response with a file's content; an empty stream when the call failed.
    /// </summary>
    [MessageContract]
    public class AttachmentDataResponse : AttachmentResponse
    {
        [MessageBodyMember] public Stream Stream { get; set; }
    }

    /// <summary>
    /// A request that sends a file: its content is the body, all else headers.
    /// </summary>
    [MessageContract]
    public class AttachmentDataRequest
    {
        [MessageHeader] public string FileName { get; set; }
        [MessageBodyMember] public Stream Stream { get; set; }
    }

    /// <summary>
    /// A request for a file's content: all of it, or the bytes from RangeFrom to RangeTo (both included).
    /// </summary>
    [MessageContract]
    public class AttachmentRangeRequest
    {
        [MessageBodyMember] public long? RangeFrom { get; set; }
        [MessageBodyMember] public long? RangeTo { get; set; }
    }

    /// <summary>
    /// A request for an image's thumbnail: Size is its height in portrait, else its width.
    /// </summary>
    [MessageContract]
    public class AttachmentThumbnailRequest
    {
        [MessageBodyMember] public int Size { get; set; }
        [MessageBodyMember] public bool Portrait { get; set; }
    }
}
