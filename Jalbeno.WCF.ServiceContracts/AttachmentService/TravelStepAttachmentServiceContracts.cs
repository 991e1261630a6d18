/*
 * Declares the travel step attachment service: WCF operations to list, read, add, change, delete
 * and test the attachments of a travel step, the TravelStepAttachment record, and one request and
 * one response message per operation. A travel step is addressed by TravelStepId and a single
 * attachment by TravelStepAttachmentId. The record has a Note but, unlike stage and tour
 * attachments, no Sort. Add and content-update requests derive from AttachmentDataRequest and send
 * their id as a message header, while content is read through a request built on
 * AttachmentRangeRequest.
 */
using System.Runtime.Serialization;
using System.ServiceModel;
using Jalbeno.WCF.AttachmentService.Contracts.DataContracts;
using Jalbeno.WCF.AttachmentService.Contracts.MessageContracts;

namespace Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts
{
    /// <summary>
    /// The attachments of travel steps.
    /// </summary>
    [ServiceContract]
    public interface ITravelStepAttachmentService
    {
        /// <summary>
        /// Returns the record only; content comes from GetTravelStepAttachmentData.
        /// </summary>
        [OperationContract]
        GetTravelStepAttachmentResponse GetTravelStepAttachment(GetTravelStepAttachmentRequest request);

        /// <summary>
        /// Returns all attachments of the travel step in one array.
        /// </summary>
        [OperationContract]
        GetTravelStepAttachmentsResponse GetTravelStepAttachments(GetTravelStepAttachmentsRequest request);

        /// <summary>
        /// Its request inherits from AttachmentRangeRequest, so whatever that base adds applies
        /// alongside TravelStepAttachmentId.
        /// </summary>
        [OperationContract]
        GetTravelStepAttachmentDataResponse GetTravelStepAttachmentData(GetTravelStepAttachmentDataRequest request);

        /// <summary>
        /// The response holds the added record; its TravelStepAttachmentId is the key the other
        /// single-attachment calls take.
        /// </summary>
        [OperationContract]
        AddTravelStepAttachmentResponse AddTravelStepAttachment(AddTravelStepAttachmentRequest request);

        /// <summary>
        /// Removes one attachment by its id; no call here clears a whole travel step.
        /// </summary>
        [OperationContract]
        DeleteTravelStepAttachmentResponse DeleteTravelStepAttachment(DeleteTravelStepAttachmentRequest request);

        /// <summary>
        /// Sends the full record in the body, Note included, and returns the stored record.
        /// </summary>
        [OperationContract]
        UpdateTravelStepAttachmentResponse UpdateTravelStepAttachment(UpdateTravelStepAttachmentRequest request);

        [OperationContract]
        UpdateTravelStepAttachmentDataResponse UpdateTravelStepAttachmentData(UpdateTravelStepAttachmentDataRequest request);

        /// <summary>
        /// Answers with a bool, so testing for attachments needs no array.
        /// </summary>
        [OperationContract]
        HasTravelStepAttachmentsResponse HasTravelStepAttachments(HasTravelStepAttachmentsRequest request);
    }
}

namespace Jalbeno.WCF.AttachmentService.Contracts.DataContracts
{
    [DataContract]
    public class TravelStepAttachment : AttachmentBase
    {
        [DataMember] public int TravelStepId { get; set; }
        [DataMember] public int TravelStepAttachmentId { get; set; }
        [DataMember] public string Note { get; set; }
    }
}

namespace Jalbeno.WCF.AttachmentService.Contracts.MessageContracts
{
    [MessageContract]
    public class GetTravelStepAttachmentRequest
    {
        [MessageBodyMember] public int TravelStepAttachmentId { get; set; }
    }

    [MessageContract]
    public class GetTravelStepAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public TravelStepAttachment TravelStepAttachment { get; set; }
    }

    [MessageContract]
    public class GetTravelStepAttachmentsRequest
    {
        [MessageBodyMember] public int TravelStepId { get; set; }
    }

    [MessageContract]
    public class GetTravelStepAttachmentsResponse : AttachmentResponse
    {
        [MessageBodyMember] public TravelStepAttachment[] TravelStepAttachments { get; set; }
    }

    [MessageContract]
    public class GetTravelStepAttachmentDataRequest : AttachmentRangeRequest
    {
        [MessageBodyMember] public int TravelStepAttachmentId { get; set; }
    }

    [MessageContract]
    public class GetTravelStepAttachmentDataResponse : AttachmentDataResponse
    {
    }

    [MessageContract]
    public class AddTravelStepAttachmentRequest : AttachmentDataRequest
    {
        /// <summary>
        /// A header, not a body member: the owning travel step's id.
        /// </summary>
        [MessageHeader] public int TravelStepId { get; set; }
    }

    [MessageContract]
    public class AddTravelStepAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public TravelStepAttachment TravelStepAttachment { get; set; }
    }

    [MessageContract]
    public class DeleteTravelStepAttachmentRequest
    {
        [MessageBodyMember] public int TravelStepAttachmentId { get; set; }
    }

    [MessageContract]
    public class DeleteTravelStepAttachmentResponse : AttachmentResponse
    {
    }

    [MessageContract]
    public class UpdateTravelStepAttachmentRequest
    {
        [MessageBodyMember] public TravelStepAttachment TravelStepAttachment { get; set; }
    }

    [MessageContract]
    public class UpdateTravelStepAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public TravelStepAttachment TravelStepAttachment { get; set; }
    }

    [MessageContract]
    public class UpdateTravelStepAttachmentDataRequest : AttachmentDataRequest
    {
        /// <summary>
        /// A header naming the attachment whose content is replaced.
        /// </summary>
        [MessageHeader] public int TravelStepAttachmentId { get; set; }
    }

    [MessageContract]
    public class UpdateTravelStepAttachmentDataResponse : AttachmentResponse
    {
        [MessageBodyMember] public TravelStepAttachment TravelStepAttachment { get; set; }
    }

    [MessageContract]
    public class HasTravelStepAttachmentsRequest
    {
        [MessageBodyMember] public int TravelStepId { get; set; }
    }

    [MessageContract]
    public class HasTravelStepAttachmentsResponse : AttachmentResponse
    {
        [MessageBodyMember] public bool HasAttachments { get; set; }
    }
}
