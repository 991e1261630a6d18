/*
 * Declares the WCF contract for instrument attachments: a service interface, the
 * InstrumentAttachment record and a request and response message for each operation. Requests are
 * keyed by InstrumentId for listing, presence check, adding and bulk deletion, and by
 * InstrumentAttachmentId for everything that touches one attachment. The Add reply supplies the
 * InstrumentAttachmentId later calls need. Metadata changes send the full record, while content
 * moves through the GetData and UpdateData messages. The content download request here has no base
 * type, so it cannot ask for a partial range as the other attachment contracts can.
 */
using System.Runtime.Serialization;
using System.ServiceModel;
using Jalbeno.WCF.AttachmentService.Contracts.DataContracts;
using Jalbeno.WCF.AttachmentService.Contracts.MessageContracts;

namespace Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts
{
    /// <summary>
    /// The attachments of instruments.
    /// </summary>
    [ServiceContract]
    public interface IInstrumentAttachmentService
    {
        /// <summary>
        /// Reads one attachment record by id.
        /// </summary>
        [OperationContract]
        GetInstrumentAttachmentResponse GetInstrumentAttachment(GetInstrumentAttachmentRequest request);

        /// <summary>
        /// Lists every attachment of one instrument as an array.
        /// </summary>
        [OperationContract]
        GetInstrumentAttachmentsResponse GetInstrumentAttachments(GetInstrumentAttachmentsRequest request);

        /// <summary>
        /// Downloads content; its request only carries the attachment id and does not extend
        /// AttachmentRangeRequest.
        /// </summary>
        [OperationContract]
        GetInstrumentAttachmentDataResponse GetInstrumentAttachmentData(GetInstrumentAttachmentDataRequest request);

        /// <summary>
        /// Adds content under an InstrumentId and returns the created record.
        /// </summary>
        [OperationContract]
        AddInstrumentAttachmentResponse AddInstrumentAttachment(AddInstrumentAttachmentRequest request);

        [OperationContract]
        DeleteInstrumentAttachmentResponse DeleteInstrumentAttachment(DeleteInstrumentAttachmentRequest request);

        /// <summary>
        /// Removes all attachments of one instrument in a single call, keyed by InstrumentId rather
        /// than an attachment id.
        /// </summary>
        [OperationContract]
        DeleteInstrumentAttachmentsResponse DeleteInstrumentAttachments(DeleteInstrumentAttachmentsRequest request);

        /// <summary>
        /// Saves metadata changes such as FileType and Note from a full record.
        /// </summary>
        [OperationContract]
        UpdateInstrumentAttachmentResponse UpdateInstrumentAttachment(UpdateInstrumentAttachmentRequest request);

        /// <summary>
        /// Overwrites the content of one attachment by its id.
        /// </summary>
        [OperationContract]
        UpdateInstrumentAttachmentDataResponse UpdateInstrumentAttachmentData(UpdateInstrumentAttachmentDataRequest request);

        [OperationContract]
        HasInstrumentAttachmentsResponse HasInstrumentAttachments(HasInstrumentAttachmentsRequest request);
    }
}

namespace Jalbeno.WCF.AttachmentService.Contracts.DataContracts
{
    /// <summary>
    /// Besides the two ids and Note, this record carries a FileType typed as AttachmentFileType; it
    /// has no Sort field.
    /// </summary>
    [DataContract]
    public class InstrumentAttachment : AttachmentBase
    {
        [DataMember] public int InstrumentId { get; set; }
        [DataMember] public int InstrumentAttachmentId { get; set; }
        [DataMember] public AttachmentFileType FileType { get; set; }
        [DataMember] public string Note { get; set; }
    }
}

namespace Jalbeno.WCF.AttachmentService.Contracts.MessageContracts
{
    [MessageContract]
    public class GetInstrumentAttachmentRequest
    {
        [MessageBodyMember] public int InstrumentAttachmentId { get; set; }
    }

    [MessageContract]
    public class GetInstrumentAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public InstrumentAttachment InstrumentAttachment { get; set; }
    }

    [MessageContract]
    public class GetInstrumentAttachmentsRequest
    {
        [MessageBodyMember] public int InstrumentId { get; set; }
    }

    [MessageContract]
    public class GetInstrumentAttachmentsResponse : AttachmentResponse
    {
        [MessageBodyMember] public InstrumentAttachment[] InstrumentAttachments { get; set; }
    }

    /// <summary>
    /// Has no base class, so only InstrumentAttachmentId is sent; an unset id arrives as 0.
    /// </summary>
    [MessageContract]
    public class GetInstrumentAttachmentDataRequest
    {
        [MessageBodyMember] public int InstrumentAttachmentId { get; set; }
    }

    [MessageContract]
    public class GetInstrumentAttachmentDataResponse : AttachmentDataResponse
    {
    }

    [MessageContract]
    public class AddInstrumentAttachmentRequest : AttachmentDataRequest
    {
        /// <summary>
        /// Header member, so the owning instrument is named outside the body defined by
        /// AttachmentDataRequest.
        /// </summary>
        [MessageHeader] public int InstrumentId { get; set; }
    }

    [MessageContract]
    public class AddInstrumentAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public InstrumentAttachment InstrumentAttachment { get; set; }
    }

    [MessageContract]
    public class DeleteInstrumentAttachmentRequest
    {
        [MessageBodyMember] public int InstrumentAttachmentId { get; set; }
    }

    [MessageContract]
    public class DeleteInstrumentAttachmentResponse : AttachmentResponse
    {
    }

    /// <summary>
    /// Carries only the parent id; every attachment under that instrument is targeted.
    /// </summary>
    [MessageContract]
    public class DeleteInstrumentAttachmentsRequest
    {
        [MessageBodyMember] public int InstrumentId { get; set; }
    }

    [MessageContract]
    public class DeleteInstrumentAttachmentsResponse : AttachmentResponse
    {
    }

    [MessageContract]
    public class UpdateInstrumentAttachmentRequest
    {
        [MessageBodyMember] public InstrumentAttachment InstrumentAttachment { get; set; }
    }

    [MessageContract]
    public class UpdateInstrumentAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public InstrumentAttachment InstrumentAttachment { get; set; }
    }

    [MessageContract]
    public class UpdateInstrumentAttachmentDataRequest : AttachmentDataRequest
    {
        /// <summary>
        /// The attachment whose content is replaced is named in the header.
        /// </summary>
        [MessageHeader] public int InstrumentAttachmentId { get; set; }
    }

    [MessageContract]
    public class UpdateInstrumentAttachmentDataResponse : AttachmentResponse
    {
        [MessageBodyMember] public InstrumentAttachment InstrumentAttachment { get; set; }
    }

    [MessageContract]
    public class HasInstrumentAttachmentsRequest
    {
        [MessageBodyMember] public int InstrumentId { get; set; }
    }

    [MessageContract]
    public class HasInstrumentAttachmentsResponse : AttachmentResponse
    {
        /// <summary>
        /// Defaults to false when not set.
        /// </summary>
        [MessageBodyMember] public bool HasAttachments { get; set; }
    }
}
