/*
 * Declares the WCF contract for attachments of contract documents: a service interface, the
 * ContractDocumentAttachment record it exchanges, and one request and one response message type
 * for each operation. Operations are keyed either by the parent ContractDocumentId (listing,
 * presence check, adding) or by one ContractDocumentAttachmentId (reading, downloading content,
 * deleting, replacing content). A caller usually adds an attachment first and keeps the
 * ContractDocumentAttachmentId from the returned record, because every per-attachment request
 * takes that value. Metadata and file content travel separately: Update sends the whole record,
 * while GetData and UpdateData move the content through messages built on the shared attachment
 * base types.
 */
using System.Runtime.Serialization;
using System.ServiceModel;
using Jalbeno.WCF.AttachmentService.Contracts.DataContracts;
using Jalbeno.WCF.AttachmentService.Contracts.MessageContracts;

namespace Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts
{
    /// <summary>
    /// The attachments of contract confirmations.
    /// </summary>
    [ServiceContract]
    public interface IContractDocumentAttachmentService
    {
        /// <summary>
        /// Reads one record by its ContractDocumentAttachmentId; like every response in this
        /// contract, the reply derives from AttachmentResponse.
        /// </summary>
        [OperationContract]
        GetContractDocumentAttachmentResponse GetContractDocumentAttachment(GetContractDocumentAttachmentRequest request);

        /// <summary>
        /// Lists all attachments of one contract document in a single array rather than one call
        /// per attachment.
        /// </summary>
        [OperationContract]
        GetContractDocumentAttachmentsResponse GetContractDocumentAttachments(GetContractDocumentAttachmentsRequest request);

        /// <summary>
        /// Downloads file content; the request derives from AttachmentRangeRequest, so it can carry
        /// whatever range that base type defines.
        /// </summary>
        [OperationContract]
        GetContractDocumentAttachmentDataResponse GetContractDocumentAttachmentData(GetContractDocumentAttachmentDataRequest request);

        /// <summary>
        /// Uploads a new attachment under a ContractDocumentId and returns the created record,
        /// whose ContractDocumentAttachmentId the other per-attachment operations need.
        /// </summary>
        [OperationContract]
        AddContractDocumentAttachmentResponse AddContractDocumentAttachment(AddContractDocumentAttachmentRequest request);

        /// <summary>
        /// Deletes a single attachment by id; this contract has no operation that removes all
        /// attachments of a document at once.
        /// </summary>
        [OperationContract]
        DeleteContractDocumentAttachmentResponse DeleteContractDocumentAttachment(DeleteContractDocumentAttachmentRequest request);

        /// <summary>
        /// Changes metadata such as Note by sending the whole record back and receiving the stored
        /// record in reply.
        /// </summary>
        [OperationContract]
        UpdateContractDocumentAttachmentResponse UpdateContractDocumentAttachment(UpdateContractDocumentAttachmentRequest request);

        /// <summary>
        /// Replaces the content of an existing attachment, keyed by its id, and returns the record
        /// after the change.
        /// </summary>
        [OperationContract]
        UpdateContractDocumentAttachmentDataResponse UpdateContractDocumentAttachmentData(UpdateContractDocumentAttachmentDataRequest request);

        [OperationContract]
        HasContractDocumentAttachmentsResponse HasContractDocumentAttachments(HasContractDocumentAttachmentsRequest request);
    }
}

namespace Jalbeno.WCF.AttachmentService.Contracts.DataContracts
{
    /// <summary>
    /// Adds the parent ContractDocumentId, its own ContractDocumentAttachmentId and a free-text
    /// Note to AttachmentBase; unlike several other attachment records, it has no Sort field.
    /// </summary>
    [DataContract]
    public class ContractDocumentAttachment : AttachmentBase
    {
        [DataMember] public int ContractDocumentId { get; set; }
        [DataMember] public int ContractDocumentAttachmentId { get; set; }
        [DataMember] public string Note { get; set; }
    }
}

namespace Jalbeno.WCF.AttachmentService.Contracts.MessageContracts
{
    [MessageContract]
    public class GetContractDocumentAttachmentRequest
    {
        [MessageBodyMember] public int ContractDocumentAttachmentId { get; set; }
    }

    [MessageContract]
    public class GetContractDocumentAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public ContractDocumentAttachment ContractDocumentAttachment { get; set; }
    }

    [MessageContract]
    public class GetContractDocumentAttachmentsRequest
    {
        [MessageBodyMember] public int ContractDocumentId { get; set; }
    }

    [MessageContract]
    public class GetContractDocumentAttachmentsResponse : AttachmentResponse
    {
        [MessageBodyMember] public ContractDocumentAttachment[] ContractDocumentAttachments { get; set; }
    }

    [MessageContract]
    public class GetContractDocumentAttachmentDataRequest : AttachmentRangeRequest
    {
        [MessageBodyMember] public int ContractDocumentAttachmentId { get; set; }
    }

    /// <summary>
    /// Declares no members, so the download reply carries only what AttachmentDataResponse defines.
    /// </summary>
    [MessageContract]
    public class GetContractDocumentAttachmentDataResponse : AttachmentDataResponse
    {
    }

    [MessageContract]
    public class AddContractDocumentAttachmentRequest : AttachmentDataRequest
    {
        /// <summary>
        /// Sent as a SOAP message header rather than in the body, which the data request base type
        /// supplies; the UpdateData request places its attachment id the same way.
        /// </summary>
        [MessageHeader] public int ContractDocumentId { get; set; }
    }

    [MessageContract]
    public class AddContractDocumentAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public ContractDocumentAttachment ContractDocumentAttachment { get; set; }
    }

    [MessageContract]
    public class DeleteContractDocumentAttachmentRequest
    {
        [MessageBodyMember] public int ContractDocumentAttachmentId { get; set; }
    }

    [MessageContract]
    public class DeleteContractDocumentAttachmentResponse : AttachmentResponse
    {
    }

    [MessageContract]
    public class UpdateContractDocumentAttachmentRequest
    {
        [MessageBodyMember] public ContractDocumentAttachment ContractDocumentAttachment { get; set; }
    }

    [MessageContract]
    public class UpdateContractDocumentAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public ContractDocumentAttachment ContractDocumentAttachment { get; set; }
    }

    [MessageContract]
    public class UpdateContractDocumentAttachmentDataRequest : AttachmentDataRequest
    {
        [MessageHeader] public int ContractDocumentAttachmentId { get; set; }
    }

    [MessageContract]
    public class UpdateContractDocumentAttachmentDataResponse : AttachmentResponse
    {
        [MessageBodyMember] public ContractDocumentAttachment ContractDocumentAttachment { get; set; }
    }

    [MessageContract]
    public class HasContractDocumentAttachmentsRequest
    {
        [MessageBodyMember] public int ContractDocumentId { get; set; }
    }

    [MessageContract]
    public class HasContractDocumentAttachmentsResponse : AttachmentResponse
    {
        /// <summary>
        /// False is the default for bool, so a reply where the flag is never set reads as having no
        /// attachments.
        /// </summary>
        [MessageBodyMember] public bool HasAttachments { get; set; }
    }
}
