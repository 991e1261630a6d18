/*
 * Defines the WCF contract for activity attachments with its data and message contracts. Each
 * operation takes a request message and returns a response based on AttachmentResponse. Requests
 * name either one attachment by ActivityAttachmentId or all attachments of an activity by
 * ActivityId. The two requests that carry file data derive from AttachmentDataRequest and send
 * their id as a message header, while the other requests put it in the body.
 */
using System.Runtime.Serialization;
using System.ServiceModel;
using Jalbeno.WCF.AttachmentService.Contracts.DataContracts;
using Jalbeno.WCF.AttachmentService.Contracts.MessageContracts;

namespace Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts
{
    /// <summary>
    /// The attachments of activities.
    /// </summary>
    [ServiceContract]
    public interface IActivityAttachmentService
    {
        /// <summary>
        /// One attachment's metadata, by ActivityAttachmentId.
        /// </summary>
        [OperationContract]
        GetActivityAttachmentResponse GetActivityAttachment(GetActivityAttachmentRequest request);

        /// <summary>
        /// The metadata of every attachment of ActivityId, as an array.
        /// </summary>
        [OperationContract]
        GetActivityAttachmentsResponse GetActivityAttachments(GetActivityAttachmentsRequest request);

        /// <summary>
        /// The stored file data; the request also carries the range fields of
        /// AttachmentRangeRequest.
        /// </summary>
        [OperationContract]
        GetActivityAttachmentDataResponse GetActivityAttachmentData(GetActivityAttachmentDataRequest request);

        /// <summary>
        /// Creates an attachment for the header's ActivityId and returns the new
        /// ActivityAttachment.
        /// </summary>
        [OperationContract]
        AddActivityAttachmentResponse AddActivityAttachment(AddActivityAttachmentRequest request);

        /// <summary>
        /// Removes one attachment, by ActivityAttachmentId.
        /// </summary>
        [OperationContract]
        DeleteActivityAttachmentResponse DeleteActivityAttachment(DeleteActivityAttachmentRequest request);

        /// <summary>
        /// Removes all attachments of ActivityId at once.
        /// </summary>
        [OperationContract]
        DeleteActivityAttachmentsResponse DeleteActivityAttachments(DeleteActivityAttachmentsRequest request);

        /// <summary>
        /// Sends the whole ActivityAttachment, not just the changed fields, and gets it back.
        /// </summary>
        [OperationContract]
        UpdateActivityAttachmentResponse UpdateActivityAttachment(UpdateActivityAttachmentRequest request);

        /// <summary>
        /// Replaces the file data of the attachment named in the header and returns its metadata.
        /// </summary>
        [OperationContract]
        UpdateActivityAttachmentDataResponse UpdateActivityAttachmentData(UpdateActivityAttachmentDataRequest request);

        /// <summary>
        /// Answers only whether ActivityId has any attachment, without listing them.
        /// </summary>
        [OperationContract]
        HasActivityAttachmentsResponse HasActivityAttachments(HasActivityAttachmentsRequest request);
    }
}

namespace Jalbeno.WCF.AttachmentService.Contracts.DataContracts
{
    [DataContract]
    public class ActivityAttachment : AttachmentBase
    {
        /// <summary>
        /// ActivityId links to the activity; ActivityAttachmentId is the attachment's own id, used
        /// by the single-attachment requests.
        /// </summary>
        [DataMember] public int ActivityId { get; set; }
        [DataMember] public int ActivityAttachmentId { get; set; }
        [DataMember] public string Note { get; set; }
        [DataMember] public int Sort { get; set; }
    }
}

namespace Jalbeno.WCF.AttachmentService.Contracts.MessageContracts
{
    [MessageContract]
    public class GetActivityAttachmentRequest
    {
        [MessageBodyMember] public int ActivityAttachmentId { get; set; }
    }

    [MessageContract]
    public class GetActivityAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public ActivityAttachment ActivityAttachment { get; set; }
    }

    [MessageContract]
    public class GetActivityAttachmentsRequest
    {
        [MessageBodyMember] public int ActivityId { get; set; }
    }

    [MessageContract]
    public class GetActivityAttachmentsResponse : AttachmentResponse
    {
        [MessageBodyMember] public ActivityAttachment[] ActivityAttachments { get; set; }
    }

    [MessageContract]
    public class GetActivityAttachmentDataRequest : AttachmentRangeRequest
    {
        [MessageBodyMember] public int ActivityAttachmentId { get; set; }
    }

    [MessageContract]
    public class GetActivityAttachmentDataResponse : AttachmentDataResponse
    {
    }

    [MessageContract]
    public class AddActivityAttachmentRequest : AttachmentDataRequest
    {
        /// <summary>
        /// A header, not a body member, as in UpdateActivityAttachmentDataRequest.
        /// </summary>
        [MessageHeader] public int ActivityId { get; set; }
    }

    [MessageContract]
    public class AddActivityAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public ActivityAttachment ActivityAttachment { get; set; }
    }

    [MessageContract]
    public class DeleteActivityAttachmentRequest
    {
        [MessageBodyMember] public int ActivityAttachmentId { get; set; }
    }

    [MessageContract]
    public class DeleteActivityAttachmentResponse : AttachmentResponse
    {
    }

    [MessageContract]
    public class DeleteActivityAttachmentsRequest
    {
        [MessageBodyMember] public int ActivityId { get; set; }
    }

    [MessageContract]
    public class DeleteActivityAttachmentsResponse : AttachmentResponse
    {
    }

    [MessageContract]
    public class UpdateActivityAttachmentRequest
    {
        [MessageBodyMember] public ActivityAttachment ActivityAttachment { get; set; }
    }

    [MessageContract]
    public class UpdateActivityAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public ActivityAttachment ActivityAttachment { get; set; }
    }

    [MessageContract]
    public class UpdateActivityAttachmentDataRequest : AttachmentDataRequest
    {
        [MessageHeader] public int ActivityAttachmentId { get; set; }
    }

    [MessageContract]
    public class UpdateActivityAttachmentDataResponse : AttachmentResponse
    {
        [MessageBodyMember] public ActivityAttachment ActivityAttachment { get; set; }
    }

    [MessageContract]
    public class HasActivityAttachmentsRequest
    {
        [MessageBodyMember] public int ActivityId { get; set; }
    }

    [MessageContract]
    public class HasActivityAttachmentsResponse : AttachmentResponse
    {
        [MessageBodyMember] public bool HasAttachments { get; set; }
    }
}
