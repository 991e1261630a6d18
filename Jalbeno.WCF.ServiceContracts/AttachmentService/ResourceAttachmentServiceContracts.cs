/*
 * Declares the WCF service for the attachments of resources, its ResourceAttachment data contract,
 * and one request and one response message per operation. Besides single-attachment reads, adds,
 * updates and deletes, it can remove every attachment of a resource at once and can fetch
 * thumbnail data. The full-data operation and the thumbnail operation both answer with
 * GetResourceAttachmentDataResponse, and the resource container contract returns that type too.
 * Requests that carry content derive from AttachmentDataRequest and name their target in message
 * headers. All other requests use body members.
 */
using System.Runtime.Serialization;
using System.ServiceModel;
using Jalbeno.WCF.AttachmentService.Contracts.DataContracts;
using Jalbeno.WCF.AttachmentService.Contracts.MessageContracts;

namespace Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts
{
    /// <summary>
    /// The attachments of resources.
    /// </summary>
    [ServiceContract]
    public interface IResourceAttachmentService
    {
        [OperationContract]
        GetResourceAttachmentResponse GetResourceAttachment(GetResourceAttachmentRequest request);

        [OperationContract]
        GetResourceAttachmentsResponse GetResourceAttachments(GetResourceAttachmentsRequest request);

        [OperationContract]
        GetResourceAttachmentDataResponse GetResourceAttachmentData(GetResourceAttachmentDataRequest request);

        /// <summary>
        /// Answers with the same type as GetResourceAttachmentData, so clients read thumbnails and
        /// full content alike. Only the request differs: it derives from AttachmentThumbnailRequest
        /// instead of AttachmentRangeRequest.
        /// </summary>
        [OperationContract]
        GetResourceAttachmentDataResponse GetResourceAttachmentThumbnailData(GetResourceAttachmentThumbnailDataRequest request);

        [OperationContract]
        AddResourceAttachmentResponse AddResourceAttachment(AddResourceAttachmentRequest request);

        [OperationContract]
        DeleteResourceAttachmentResponse DeleteResourceAttachment(DeleteResourceAttachmentRequest request);

        /// <summary>
        /// Removes every attachment of the resource named in the request. DeleteResourceAttachment,
        /// by contrast, takes a single attachment id.
        /// </summary>
        [OperationContract]
        DeleteResourceAttachmentsResponse DeleteResourceAttachments(DeleteResourceAttachmentsRequest request);

        [OperationContract]
        UpdateResourceAttachmentResponse UpdateResourceAttachment(UpdateResourceAttachmentRequest request);

        [OperationContract]
        UpdateResourceAttachmentDataResponse UpdateResourceAttachmentData(UpdateResourceAttachmentDataRequest request);

        [OperationContract]
        HasResourceAttachmentsResponse HasResourceAttachments(HasResourceAttachmentsRequest request);
    }
}

namespace Jalbeno.WCF.AttachmentService.Contracts.DataContracts
{
    /// <summary>
    /// Adds only the resource id, attachment id, note and sort value to AttachmentBase. Unlike
    /// ProductionAttachment, it has no owner or category members.
    /// </summary>
    [DataContract]
    public class ResourceAttachment : AttachmentBase
    {
        [DataMember] public int ResourceId { get; set; }
        [DataMember] public int ResourceAttachmentId { get; set; }
        [DataMember] public string Note { get; set; }
        [DataMember] public int Sort { get; set; }
    }
}

namespace Jalbeno.WCF.AttachmentService.Contracts.MessageContracts
{
    [MessageContract]
    public class GetResourceAttachmentRequest
    {
        [MessageBodyMember] public int ResourceAttachmentId { get; set; }
    }

    [MessageContract]
    public class GetResourceAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public ResourceAttachment ResourceAttachment { get; set; }
    }

    [MessageContract]
    public class GetResourceAttachmentsRequest
    {
        [MessageBodyMember] public int ResourceId { get; set; }
    }

    [MessageContract]
    public class GetResourceAttachmentsResponse : AttachmentResponse
    {
        [MessageBodyMember] public ResourceAttachment[] ResourceAttachments { get; set; }
    }

    [MessageContract]
    public class GetResourceAttachmentDataRequest : AttachmentRangeRequest
    {
        [MessageBodyMember] public int ResourceAttachmentId { get; set; }
    }

    /// <summary>
    /// Has no members of its own; everything comes from AttachmentDataResponse. A message
    /// contract's wrapper name still defaults to this type's name, so renaming the class changes
    /// the wire format.
    /// </summary>
    [MessageContract]
    public class GetResourceAttachmentDataResponse : AttachmentDataResponse
    {
    }

    [MessageContract]
    public class GetResourceAttachmentThumbnailDataRequest : AttachmentThumbnailRequest
    {
        /// <summary>
        /// Picks the attachment whose thumbnail is wanted. Any further thumbnail settings come from
        /// AttachmentThumbnailRequest.
        /// </summary>
        [MessageBodyMember] public int ResourceAttachmentId { get; set; }
    }

    [MessageContract]
    public class AddResourceAttachmentRequest : AttachmentDataRequest
    {
        /// <summary>
        /// Sent as a message header, like the ids of the other AttachmentDataRequest-derived
        /// requests, so the service reads the target resource from the headers.
        /// </summary>
        [MessageHeader] public int ResourceId { get; set; }
    }

    [MessageContract]
    public class AddResourceAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public ResourceAttachment ResourceAttachment { get; set; }
    }

    [MessageContract]
    public class DeleteResourceAttachmentRequest
    {
        [MessageBodyMember] public int ResourceAttachmentId { get; set; }
    }

    [MessageContract]
    public class DeleteResourceAttachmentResponse : AttachmentResponse
    {
    }

    [MessageContract]
    public class DeleteResourceAttachmentsRequest
    {
        /// <summary>
        /// This is a resource id, not an attachment id, so every attachment of that resource is
        /// affected.
        /// </summary>
        [MessageBodyMember] public int ResourceId { get; set; }
    }

    [MessageContract]
    public class DeleteResourceAttachmentsResponse : AttachmentResponse
    {
    }

    [MessageContract]
    public class UpdateResourceAttachmentRequest
    {
        /// <summary>
        /// The full ResourceAttachment is sent, including ResourceId and ResourceAttachmentId, so
        /// the caller supplies every data member.
        /// </summary>
        [MessageBodyMember] public ResourceAttachment ResourceAttachment { get; set; }
    }

    [MessageContract]
    public class UpdateResourceAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public ResourceAttachment ResourceAttachment { get; set; }
    }

    [MessageContract]
    public class UpdateResourceAttachmentDataRequest : AttachmentDataRequest
    {
        /// <summary>
        /// Names the attachment whose content is replaced. It travels as a header, like ResourceId
        /// in AddResourceAttachmentRequest.
        /// </summary>
        [MessageHeader] public int ResourceAttachmentId { get; set; }
    }

    [MessageContract]
    public class UpdateResourceAttachmentDataResponse : AttachmentResponse
    {
        [MessageBodyMember] public ResourceAttachment ResourceAttachment { get; set; }
    }

    [MessageContract]
    public class HasResourceAttachmentsRequest
    {
        [MessageBodyMember] public int ResourceId { get; set; }
    }

    [MessageContract]
    public class HasResourceAttachmentsResponse : AttachmentResponse
    {
        [MessageBodyMember] public bool HasAttachments { get; set; }
    }
}
