/*
 * Declares the WCF contract for attachments of measure types, with the same shape as the other
 * attachment contracts: a service interface, the MeasureTypeAttachment record and one request and
 * one response message per operation. MeasureTypeId drives listing, the presence check, adding and
 * bulk deletion; MeasureTypeAttachmentId drives reading, downloading, metadata updates and content
 * replacement. The Add reply supplies the attachment id for later calls. Metadata and content are
 * changed by separate operations, so updating a Note never resends the file.
 */
using System.Runtime.Serialization;
using System.ServiceModel;
using Jalbeno.WCF.AttachmentService.Contracts.DataContracts;
using Jalbeno.WCF.AttachmentService.Contracts.MessageContracts;

namespace Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts
{
    /// <summary>
    /// The attachments of measure types.
    /// </summary>
    [ServiceContract]
    public interface IMeasureTypeAttachmentService
    {
        /// <summary>
        /// Reads one record by attachment id.
        /// </summary>
        [OperationContract]
        GetMeasureTypeAttachmentResponse GetMeasureTypeAttachment(GetMeasureTypeAttachmentRequest request);

        /// <summary>
        /// Returns every attachment of a measure type in one array.
        /// </summary>
        [OperationContract]
        GetMeasureTypeAttachmentsResponse GetMeasureTypeAttachments(GetMeasureTypeAttachmentsRequest request);

        /// <summary>
        /// Downloads file content through a request built on AttachmentRangeRequest.
        /// </summary>
        [OperationContract]
        GetMeasureTypeAttachmentDataResponse GetMeasureTypeAttachmentData(GetMeasureTypeAttachmentDataRequest request);

        /// <summary>
        /// Stores new content for a MeasureTypeId and returns the created record.
        /// </summary>
        [OperationContract]
        AddMeasureTypeAttachmentResponse AddMeasureTypeAttachment(AddMeasureTypeAttachmentRequest request);

        /// <summary>
        /// Removes one attachment.
        /// </summary>
        [OperationContract]
        DeleteMeasureTypeAttachmentResponse DeleteMeasureTypeAttachment(DeleteMeasureTypeAttachmentRequest request);

        /// <summary>
        /// Removes all attachments of a measure type; keyed by MeasureTypeId.
        /// </summary>
        [OperationContract]
        DeleteMeasureTypeAttachmentsResponse DeleteMeasureTypeAttachments(DeleteMeasureTypeAttachmentsRequest request);

        /// <summary>
        /// Saves metadata from a full record; the content is left to UpdateData.
        /// </summary>
        [OperationContract]
        UpdateMeasureTypeAttachmentResponse UpdateMeasureTypeAttachment(UpdateMeasureTypeAttachmentRequest request);

        /// <summary>
        /// Overwrites the stored content of one attachment.
        /// </summary>
        [OperationContract]
        UpdateMeasureTypeAttachmentDataResponse UpdateMeasureTypeAttachmentData(UpdateMeasureTypeAttachmentDataRequest request);

        /// <summary>
        /// Presence check keyed by the parent MeasureTypeId.
        /// </summary>
        [OperationContract]
        HasMeasureTypeAttachmentsResponse HasMeasureTypeAttachments(HasMeasureTypeAttachmentsRequest request);
    }
}

namespace Jalbeno.WCF.AttachmentService.Contracts.DataContracts
{
    /// <summary>
    /// Carries the parent id, its own id, Note and Sort on top of AttachmentBase.
    /// </summary>
    [DataContract]
    public class MeasureTypeAttachment : AttachmentBase
    {
        [DataMember] public int MeasureTypeId { get; set; }
        [DataMember] public int MeasureTypeAttachmentId { get; set; }
        [DataMember] public string Note { get; set; }
        /// <summary>
        /// Defaults to 0 if never set.
        /// </summary>
        [DataMember] public int Sort { get; set; }
    }
}

namespace Jalbeno.WCF.AttachmentService.Contracts.MessageContracts
{
    [MessageContract]
    public class GetMeasureTypeAttachmentRequest
    {
        [MessageBodyMember] public int MeasureTypeAttachmentId { get; set; }
    }

    [MessageContract]
    public class GetMeasureTypeAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public MeasureTypeAttachment MeasureTypeAttachment { get; set; }
    }

    [MessageContract]
    public class GetMeasureTypeAttachmentsRequest
    {
        [MessageBodyMember] public int MeasureTypeId { get; set; }
    }

    [MessageContract]
    public class GetMeasureTypeAttachmentsResponse : AttachmentResponse
    {
        [MessageBodyMember] public MeasureTypeAttachment[] MeasureTypeAttachments { get; set; }
    }

    /// <summary>
    /// Range fields come from the base type; the body adds only the attachment id.
    /// </summary>
    [MessageContract]
    public class GetMeasureTypeAttachmentDataRequest : AttachmentRangeRequest
    {
        [MessageBodyMember] public int MeasureTypeAttachmentId { get; set; }
    }

    [MessageContract]
    public class GetMeasureTypeAttachmentDataResponse : AttachmentDataResponse
    {
    }

    [MessageContract]
    public class AddMeasureTypeAttachmentRequest : AttachmentDataRequest
    {
        /// <summary>
        /// Sent as a header rather than a body member.
        /// </summary>
        [MessageHeader] public int MeasureTypeId { get; set; }
    }

    [MessageContract]
    public class AddMeasureTypeAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public MeasureTypeAttachment MeasureTypeAttachment { get; set; }
    }

    [MessageContract]
    public class DeleteMeasureTypeAttachmentRequest
    {
        [MessageBodyMember] public int MeasureTypeAttachmentId { get; set; }
    }

    [MessageContract]
    public class DeleteMeasureTypeAttachmentResponse : AttachmentResponse
    {
    }

    /// <summary>
    /// Names only the parent MeasureTypeId; the response adds nothing to AttachmentResponse.
    /// </summary>
    [MessageContract]
    public class DeleteMeasureTypeAttachmentsRequest
    {
        [MessageBodyMember] public int MeasureTypeId { get; set; }
    }

    [MessageContract]
    public class DeleteMeasureTypeAttachmentsResponse : AttachmentResponse
    {
    }

    [MessageContract]
    public class UpdateMeasureTypeAttachmentRequest
    {
        [MessageBodyMember] public MeasureTypeAttachment MeasureTypeAttachment { get; set; }
    }

    [MessageContract]
    public class UpdateMeasureTypeAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public MeasureTypeAttachment MeasureTypeAttachment { get; set; }
    }

    [MessageContract]
    public class UpdateMeasureTypeAttachmentDataRequest : AttachmentDataRequest
    {
        /// <summary>
        /// The target attachment id is sent in the header.
        /// </summary>
        [MessageHeader] public int MeasureTypeAttachmentId { get; set; }
    }

    [MessageContract]
    public class UpdateMeasureTypeAttachmentDataResponse : AttachmentResponse
    {
        [MessageBodyMember] public MeasureTypeAttachment MeasureTypeAttachment { get; set; }
    }

    [MessageContract]
    public class HasMeasureTypeAttachmentsRequest
    {
        [MessageBodyMember] public int MeasureTypeId { get; set; }
    }

    [MessageContract]
    public class HasMeasureTypeAttachmentsResponse : AttachmentResponse
    {
        [MessageBodyMember] public bool HasAttachments { get; set; }
    }
}
