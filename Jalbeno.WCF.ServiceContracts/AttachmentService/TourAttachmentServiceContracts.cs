/*
 * Declares the tour attachment service: eight WCF operations over the attachments of a tour, the
 * TourAttachment record, and one request and one response message per operation. Calls on a whole
 * tour take TourId; calls on one attachment take TourAttachmentId. Record fields travel through
 * UpdateTourAttachment. File content travels through the add and content-update messages, which
 * are based on AttachmentDataRequest and carry their id as a message header. Content is read with
 * a request built on AttachmentRangeRequest.
 */
using System.Runtime.Serialization;
using System.ServiceModel;
using Jalbeno.WCF.AttachmentService.Contracts.DataContracts;
using Jalbeno.WCF.AttachmentService.Contracts.MessageContracts;

namespace Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts
{
    /// <summary>
    /// The attachments of tours.
    /// </summary>
    [ServiceContract]
    public interface ITourAttachmentService
    {
        [OperationContract]
        GetTourAttachmentResponse GetTourAttachment(GetTourAttachmentRequest request);

        /// <summary>
        /// Returns every attachment of the tour as one array; HasTourAttachments answers the
        /// question of presence with a bool alone.
        /// </summary>
        [OperationContract]
        GetTourAttachmentsResponse GetTourAttachments(GetTourAttachmentsRequest request);

        /// <summary>
        /// The request inherits from AttachmentRangeRequest, so whatever that base adds applies
        /// next to TourAttachmentId.
        /// </summary>
        [OperationContract]
        GetTourAttachmentDataResponse GetTourAttachmentData(GetTourAttachmentDataRequest request);

        /// <summary>
        /// The response holds the added record, whose TourAttachmentId is the key the get, update
        /// and delete calls take.
        /// </summary>
        [OperationContract]
        AddTourAttachmentResponse AddTourAttachment(AddTourAttachmentRequest request);

        /// <summary>
        /// Removes one attachment; no call here deletes all attachments of a tour.
        /// </summary>
        [OperationContract]
        DeleteTourAttachmentResponse DeleteTourAttachment(DeleteTourAttachmentRequest request);

        /// <summary>
        /// Replaces the record's fields from the body, Note and Sort among them, and returns the
        /// stored record.
        /// </summary>
        [OperationContract]
        UpdateTourAttachmentResponse UpdateTourAttachment(UpdateTourAttachmentRequest request);

        /// <summary>
        /// Replaces content by TourAttachmentId and returns the attachment's record, not its
        /// content.
        /// </summary>
        [OperationContract]
        UpdateTourAttachmentDataResponse UpdateTourAttachmentData(UpdateTourAttachmentDataRequest request);

        [OperationContract]
        HasTourAttachmentsResponse HasTourAttachments(HasTourAttachmentsRequest request);
    }
}

namespace Jalbeno.WCF.AttachmentService.Contracts.DataContracts
{
    [DataContract]
    public class TourAttachment : AttachmentBase
    {
        [DataMember] public int TourId { get; set; }
        [DataMember] public int TourAttachmentId { get; set; }
        [DataMember] public string Note { get; set; }
        [DataMember] public int Sort { get; set; }
    }
}

namespace Jalbeno.WCF.AttachmentService.Contracts.MessageContracts
{
    [MessageContract]
    public class GetTourAttachmentRequest
    {
        [MessageBodyMember] public int TourAttachmentId { get; set; }
    }

    [MessageContract]
    public class GetTourAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public TourAttachment TourAttachment { get; set; }
    }

    [MessageContract]
    public class GetTourAttachmentsRequest
    {
        [MessageBodyMember] public int TourId { get; set; }
    }

    [MessageContract]
    public class GetTourAttachmentsResponse : AttachmentResponse
    {
        [MessageBodyMember] public TourAttachment[] TourAttachments { get; set; }
    }

    [MessageContract]
    public class GetTourAttachmentDataRequest : AttachmentRangeRequest
    {
        [MessageBodyMember] public int TourAttachmentId { get; set; }
    }

    [MessageContract]
    public class GetTourAttachmentDataResponse : AttachmentDataResponse
    {
    }

    [MessageContract]
    public class AddTourAttachmentRequest : AttachmentDataRequest
    {
        /// <summary>
        /// The owning tour's id, sent as a message header instead of a body member.
        /// </summary>
        [MessageHeader] public int TourId { get; set; }
    }

    [MessageContract]
    public class AddTourAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public TourAttachment TourAttachment { get; set; }
    }

    [MessageContract]
    public class DeleteTourAttachmentRequest
    {
        [MessageBodyMember] public int TourAttachmentId { get; set; }
    }

    [MessageContract]
    public class DeleteTourAttachmentResponse : AttachmentResponse
    {
    }

    [MessageContract]
    public class UpdateTourAttachmentRequest
    {
        [MessageBodyMember] public TourAttachment TourAttachment { get; set; }
    }

    [MessageContract]
    public class UpdateTourAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public TourAttachment TourAttachment { get; set; }
    }

    [MessageContract]
    public class UpdateTourAttachmentDataRequest : AttachmentDataRequest
    {
        /// <summary>
        /// A header naming the attachment whose content is replaced.
        /// </summary>
        [MessageHeader] public int TourAttachmentId { get; set; }
    }

    [MessageContract]
    public class UpdateTourAttachmentDataResponse : AttachmentResponse
    {
        [MessageBodyMember] public TourAttachment TourAttachment { get; set; }
    }

    [MessageContract]
    public class HasTourAttachmentsRequest
    {
        [MessageBodyMember] public int TourId { get; set; }
    }

    [MessageContract]
    public class HasTourAttachmentsResponse : AttachmentResponse
    {
        [MessageBodyMember] public bool HasAttachments { get; set; }
    }
}
