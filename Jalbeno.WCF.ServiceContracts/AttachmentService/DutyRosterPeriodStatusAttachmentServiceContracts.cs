/*
 * Declares the WCF contract for attachments of duty roster period statuses: a service interface,
 * the DutyRosterPeriodStatusAttachment record and one request and one response message per
 * operation. Unlike the other attachment contracts, every type here, including the record and the
 * messages, sits in the ServiceContracts namespace, so code that uses them must import that
 * namespace. There is no operation that lists the attachments of a status, so a caller gets an
 * attachment id from the record returned by Add and then uses it to read, download, update or
 * delete. The Has operation is the only way here to query by DutyRosterPeriodStatusId apart from
 * Add.
 */
using System.Runtime.Serialization;
using System.ServiceModel;
using Jalbeno.WCF.AttachmentService.Contracts.DataContracts;
using Jalbeno.WCF.AttachmentService.Contracts.MessageContracts;

namespace Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts
{
    /// <summary>
    /// The attachments of duty roster periods (their status documents).
    /// </summary>
    [ServiceContract]
    public interface IDutyRosterPeriodStatusAttachmentService
    {
        /// <summary>
        /// Reads one record by DutyRosterPeriodStatusAttachmentId.
        /// </summary>
        [OperationContract]
        GetDutyRosterPeriodStatusAttachmentResponse GetDutyRosterPeriodStatusAttachment(GetDutyRosterPeriodStatusAttachmentRequest request);

        /// <summary>
        /// Downloads content; the request extends AttachmentRangeRequest.
        /// </summary>
        [OperationContract]
        GetDutyRosterPeriodStatusAttachmentDataResponse GetDutyRosterPeriodStatusAttachmentData(GetDutyRosterPeriodStatusAttachmentDataRequest request);

        /// <summary>
        /// Creates an attachment for a DutyRosterPeriodStatusId; the returned record holds the new
        /// attachment id that the per-attachment calls require.
        /// </summary>
        [OperationContract]
        AddDutyRosterPeriodStatusAttachmentResponse AddDutyRosterPeriodStatusAttachment(AddDutyRosterPeriodStatusAttachmentRequest request);

        /// <summary>
        /// Deletes one attachment; there is no bulk delete per status in this contract.
        /// </summary>
        [OperationContract]
        DeleteDutyRosterPeriodStatusAttachmentResponse DeleteDutyRosterPeriodStatusAttachment(DeleteDutyRosterPeriodStatusAttachmentRequest request);

        /// <summary>
        /// Updates metadata by sending the full record, which is returned after the change.
        /// </summary>
        [OperationContract]
        UpdateDutyRosterPeriodStatusAttachmentResponse UpdateDutyRosterPeriodStatusAttachment(UpdateDutyRosterPeriodStatusAttachmentRequest request);

        /// <summary>
        /// Replaces the content of an existing attachment by id.
        /// </summary>
        [OperationContract]
        UpdateDutyRosterPeriodStatusAttachmentDataResponse UpdateDutyRosterPeriodStatusAttachmentData(UpdateDutyRosterPeriodStatusAttachmentDataRequest request);

        [OperationContract]
        HasDutyRosterPeriodStatusAttachmentsResponse HasDutyRosterPeriodStatusAttachments(HasDutyRosterPeriodStatusAttachmentsRequest request);
    }

    /// <summary>
    /// Carries only the parent status id and its own id on top of AttachmentBase; it has no Note or
    /// Sort field.
    /// </summary>
    [DataContract]
    public class DutyRosterPeriodStatusAttachment : AttachmentBase
    {
        [DataMember] public int DutyRosterPeriodStatusId { get; set; }
        [DataMember] public int DutyRosterPeriodStatusAttachmentId { get; set; }
    }

    [MessageContract]
    public class GetDutyRosterPeriodStatusAttachmentRequest
    {
        [MessageBodyMember] public int DutyRosterPeriodStatusAttachmentId { get; set; }
    }

    [MessageContract]
    public class GetDutyRosterPeriodStatusAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public DutyRosterPeriodStatusAttachment DutyRosterPeriodStatusAttachment { get; set; }
    }

    [MessageContract]
    public class GetDutyRosterPeriodStatusAttachmentDataRequest : AttachmentRangeRequest
    {
        [MessageBodyMember] public int DutyRosterPeriodStatusAttachmentId { get; set; }
    }

    [MessageContract]
    public class GetDutyRosterPeriodStatusAttachmentDataResponse : AttachmentDataResponse
    {
    }

    [MessageContract]
    public class AddDutyRosterPeriodStatusAttachmentRequest : AttachmentDataRequest
    {
        /// <summary>
        /// Placed in the SOAP header, not in the body defined by AttachmentDataRequest.
        /// </summary>
        [MessageHeader] public int DutyRosterPeriodStatusId { get; set; }
    }

    [MessageContract]
    public class AddDutyRosterPeriodStatusAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public DutyRosterPeriodStatusAttachment DutyRosterPeriodStatusAttachment { get; set; }
    }

    [MessageContract]
    public class DeleteDutyRosterPeriodStatusAttachmentRequest
    {
        [MessageBodyMember] public int DutyRosterPeriodStatusAttachmentId { get; set; }
    }

    [MessageContract]
    public class DeleteDutyRosterPeriodStatusAttachmentResponse : AttachmentResponse
    {
    }

    [MessageContract]
    public class UpdateDutyRosterPeriodStatusAttachmentRequest
    {
        [MessageBodyMember] public DutyRosterPeriodStatusAttachment DutyRosterPeriodStatusAttachment { get; set; }
    }

    [MessageContract]
    public class UpdateDutyRosterPeriodStatusAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public DutyRosterPeriodStatusAttachment DutyRosterPeriodStatusAttachment { get; set; }
    }

    [MessageContract]
    public class UpdateDutyRosterPeriodStatusAttachmentDataRequest : AttachmentDataRequest
    {
        /// <summary>
        /// Also sent as a header, so the attachment to overwrite is named outside the message body.
        /// </summary>
        [MessageHeader] public int DutyRosterPeriodStatusAttachmentId { get; set; }
    }

    [MessageContract]
    public class UpdateDutyRosterPeriodStatusAttachmentDataResponse : AttachmentResponse
    {
        [MessageBodyMember] public DutyRosterPeriodStatusAttachment DutyRosterPeriodStatusAttachment { get; set; }
    }

    [MessageContract]
    public class HasDutyRosterPeriodStatusAttachmentsRequest
    {
        [MessageBodyMember] public int DutyRosterPeriodStatusId { get; set; }
    }

    [MessageContract]
    public class HasDutyRosterPeriodStatusAttachmentsResponse : AttachmentResponse
    {
        /// <summary>
        /// Stays false unless the service sets it.
        /// </summary>
        [MessageBodyMember] public bool HasAttachments { get; set; }
    }
}
