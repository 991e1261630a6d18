/*
 * Declares the WCF contract for attachments of measure participations: the service interface, the
 * MeasureParticipationAttachment record and a request and response message per operation.
 * Collection-level requests (list, presence check, add, bulk delete) take a
 * MeasureParticipationId, while single-attachment requests take a
 * MeasureParticipationAttachmentId. Adding returns the new record so its id can be used by later
 * get, download, update or delete calls. Metadata, including Note and Sort, travels as a whole
 * record through Update, whereas file content goes through GetData and UpdateData, whose requests
 * extend the range and data base types.
 */
using System.Runtime.Serialization;
using System.ServiceModel;
using Jalbeno.WCF.AttachmentService.Contracts.DataContracts;
using Jalbeno.WCF.AttachmentService.Contracts.MessageContracts;

namespace Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts
{
    /// <summary>
    /// The attachments of measure participations.
    /// </summary>
    [ServiceContract]
    public interface IMeasureParticipationAttachmentService
    {
        /// <summary>
        /// Reads one record by its attachment id.
        /// </summary>
        [OperationContract]
        GetMeasureParticipationAttachmentResponse GetMeasureParticipationAttachment(GetMeasureParticipationAttachmentRequest request);

        /// <summary>
        /// Lists the attachments of one participation as an array of records.
        /// </summary>
        [OperationContract]
        GetMeasureParticipationAttachmentsResponse GetMeasureParticipationAttachments(GetMeasureParticipationAttachmentsRequest request);

        /// <summary>
        /// Downloads file content; the request extends AttachmentRangeRequest.
        /// </summary>
        [OperationContract]
        GetMeasureParticipationAttachmentDataResponse GetMeasureParticipationAttachmentData(GetMeasureParticipationAttachmentDataRequest request);

        /// <summary>
        /// Uploads a new attachment for a participation and returns its stored record.
        /// </summary>
        [OperationContract]
        AddMeasureParticipationAttachmentResponse AddMeasureParticipationAttachment(AddMeasureParticipationAttachmentRequest request);

        /// <summary>
        /// Deletes a single attachment identified by MeasureParticipationAttachmentId.
        /// </summary>
        [OperationContract]
        DeleteMeasureParticipationAttachmentResponse DeleteMeasureParticipationAttachment(DeleteMeasureParticipationAttachmentRequest request);

        /// <summary>
        /// Deletes every attachment of a participation at once, so the id given must be the parent
        /// MeasureParticipationId, not an attachment id.
        /// </summary>
        [OperationContract]
        DeleteMeasureParticipationAttachmentsResponse DeleteMeasureParticipationAttachments(DeleteMeasureParticipationAttachmentsRequest request);

        /// <summary>
        /// Updates metadata by resending the whole record.
        /// </summary>
        [OperationContract]
        UpdateMeasureParticipationAttachmentResponse UpdateMeasureParticipationAttachment(UpdateMeasureParticipationAttachmentRequest request);

        /// <summary>
        /// Replaces stored content and returns the record afterwards.
        /// </summary>
        [OperationContract]
        UpdateMeasureParticipationAttachmentDataResponse UpdateMeasureParticipationAttachmentData(UpdateMeasureParticipationAttachmentDataRequest request);

        /// <summary>
        /// Checks whether a participation has attachments without transferring the list.
        /// </summary>
        [OperationContract]
        HasMeasureParticipationAttachmentsResponse HasMeasureParticipationAttachments(HasMeasureParticipationAttachmentsRequest request);
    }
}

namespace Jalbeno.WCF.AttachmentService.Contracts.DataContracts
{
    /// <summary>
    /// Extends AttachmentBase with the parent id, its own id, Note and Sort.
    /// </summary>
    [DataContract]
    public class MeasureParticipationAttachment : AttachmentBase
    {
        [DataMember] public int MeasureParticipationId { get; set; }
        [DataMember] public int MeasureParticipationAttachmentId { get; set; }
        [DataMember] public string Note { get; set; }
        /// <summary>
        /// Plain int, so a record created without setting it carries 0.
        /// </summary>
        [DataMember] public int Sort { get; set; }
    }
}

namespace Jalbeno.WCF.AttachmentService.Contracts.MessageContracts
{
    [MessageContract]
    public class GetMeasureParticipationAttachmentRequest
    {
        [MessageBodyMember] public int MeasureParticipationAttachmentId { get; set; }
    }

    [MessageContract]
    public class GetMeasureParticipationAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public MeasureParticipationAttachment MeasureParticipationAttachment { get; set; }
    }

    [MessageContract]
    public class GetMeasureParticipationAttachmentsRequest
    {
        [MessageBodyMember] public int MeasureParticipationId { get; set; }
    }

    [MessageContract]
    public class GetMeasureParticipationAttachmentsResponse : AttachmentResponse
    {
        [MessageBodyMember] public MeasureParticipationAttachment[] MeasureParticipationAttachments { get; set; }
    }

    /// <summary>
    /// Inherits its range fields from AttachmentRangeRequest and adds the attachment id in the
    /// body.
    /// </summary>
    [MessageContract]
    public class GetMeasureParticipationAttachmentDataRequest : AttachmentRangeRequest
    {
        [MessageBodyMember] public int MeasureParticipationAttachmentId { get; set; }
    }

    [MessageContract]
    public class GetMeasureParticipationAttachmentDataResponse : AttachmentDataResponse
    {
    }

    [MessageContract]
    public class AddMeasureParticipationAttachmentRequest : AttachmentDataRequest
    {
        /// <summary>
        /// Travels in the SOAP header, leaving the body to what AttachmentDataRequest defines.
        /// </summary>
        [MessageHeader] public int MeasureParticipationId { get; set; }
    }

    [MessageContract]
    public class AddMeasureParticipationAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public MeasureParticipationAttachment MeasureParticipationAttachment { get; set; }
    }

    [MessageContract]
    public class DeleteMeasureParticipationAttachmentRequest
    {
        [MessageBodyMember] public int MeasureParticipationAttachmentId { get; set; }
    }

    [MessageContract]
    public class DeleteMeasureParticipationAttachmentResponse : AttachmentResponse
    {
    }

    /// <summary>
    /// The only field is the parent id; all attachments below it are addressed.
    /// </summary>
    [MessageContract]
    public class DeleteMeasureParticipationAttachmentsRequest
    {
        [MessageBodyMember] public int MeasureParticipationId { get; set; }
    }

    [MessageContract]
    public class DeleteMeasureParticipationAttachmentsResponse : AttachmentResponse
    {
    }

    [MessageContract]
    public class UpdateMeasureParticipationAttachmentRequest
    {
        [MessageBodyMember] public MeasureParticipationAttachment MeasureParticipationAttachment { get; set; }
    }

    [MessageContract]
    public class UpdateMeasureParticipationAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public MeasureParticipationAttachment MeasureParticipationAttachment { get; set; }
    }

    [MessageContract]
    public class UpdateMeasureParticipationAttachmentDataRequest : AttachmentDataRequest
    {
        /// <summary>
        /// Header member naming the attachment whose content is overwritten.
        /// </summary>
        [MessageHeader] public int MeasureParticipationAttachmentId { get; set; }
    }

    [MessageContract]
    public class UpdateMeasureParticipationAttachmentDataResponse : AttachmentResponse
    {
        [MessageBodyMember] public MeasureParticipationAttachment MeasureParticipationAttachment { get; set; }
    }

    [MessageContract]
    public class HasMeasureParticipationAttachmentsRequest
    {
        [MessageBodyMember] public int MeasureParticipationId { get; set; }
    }

    [MessageContract]
    public class HasMeasureParticipationAttachmentsResponse : AttachmentResponse
    {
        /// <summary>
        /// Unset means false.
        /// </summary>
        [MessageBodyMember] public bool HasAttachments { get; set; }
    }
}
