/*
 * Declares the stage attachment service: eight WCF operations to read, add, change, delete and
 * check the attachments of a stage, the StageAttachment record, and one request and one response
 * message per operation. A stage is addressed by StageId and a single attachment by
 * StageAttachmentId. Messages that carry file content build on AttachmentDataRequest, and their
 * subclasses send the id as a message header. Content is read through
 * GetStageAttachmentDataRequest, which adds an id to AttachmentRangeRequest. No operation deletes
 * all attachments of a stage at once; each one is removed by its own id.
 */
using System.Runtime.Serialization;
using System.ServiceModel;
using Jalbeno.WCF.AttachmentService.Contracts.DataContracts;
using Jalbeno.WCF.AttachmentService.Contracts.MessageContracts;

namespace Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts
{
    /// <summary>
    /// The attachments of stages.
    /// </summary>
    [ServiceContract]
    public interface IStageAttachmentService
    {
        /// <summary>
        /// Returns the record only; the file content comes from GetStageAttachmentData.
        /// </summary>
        [OperationContract]
        GetStageAttachmentResponse GetStageAttachment(GetStageAttachmentRequest request);

        [OperationContract]
        GetStageAttachmentsResponse GetStageAttachments(GetStageAttachmentsRequest request);

        /// <summary>
        /// The request inherits from AttachmentRangeRequest, so whatever that base adds travels
        /// together with StageAttachmentId.
        /// </summary>
        [OperationContract]
        GetStageAttachmentDataResponse GetStageAttachmentData(GetStageAttachmentDataRequest request);

        /// <summary>
        /// The response holds the added StageAttachment; its StageAttachmentId is the key that the
        /// get, update and delete calls take.
        /// </summary>
        [OperationContract]
        AddStageAttachmentResponse AddStageAttachment(AddStageAttachmentRequest request);

        [OperationContract]
        DeleteStageAttachmentResponse DeleteStageAttachment(DeleteStageAttachmentRequest request);

        /// <summary>
        /// Replaces the record's fields from the body, Note and Sort included, and returns the
        /// stored record; content changes go through UpdateStageAttachmentData.
        /// </summary>
        [OperationContract]
        UpdateStageAttachmentResponse UpdateStageAttachment(UpdateStageAttachmentRequest request);

        [OperationContract]
        UpdateStageAttachmentDataResponse UpdateStageAttachmentData(UpdateStageAttachmentDataRequest request);

        [OperationContract]
        HasStageAttachmentsResponse HasStageAttachments(HasStageAttachmentsRequest request);
    }
}

namespace Jalbeno.WCF.AttachmentService.Contracts.DataContracts
{
    [DataContract]
    public class StageAttachment : AttachmentBase
    {
        [DataMember] public int StageId { get; set; }
        [DataMember] public int StageAttachmentId { get; set; }
        [DataMember] public string Note { get; set; }
        [DataMember] public int Sort { get; set; }
    }
}

namespace Jalbeno.WCF.AttachmentService.Contracts.MessageContracts
{
    [MessageContract]
    public class GetStageAttachmentRequest
    {
        [MessageBodyMember] public int StageAttachmentId { get; set; }
    }

    [MessageContract]
    public class GetStageAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public StageAttachment StageAttachment { get; set; }
    }

    [MessageContract]
    public class GetStageAttachmentsRequest
    {
        [MessageBodyMember] public int StageId { get; set; }
    }

    [MessageContract]
    public class GetStageAttachmentsResponse : AttachmentResponse
    {
        [MessageBodyMember] public StageAttachment[] StageAttachments { get; set; }
    }

    [MessageContract]
    public class GetStageAttachmentDataRequest : AttachmentRangeRequest
    {
        [MessageBodyMember] public int StageAttachmentId { get; set; }
    }

    [MessageContract]
    public class GetStageAttachmentDataResponse : AttachmentDataResponse
    {
    }

    [MessageContract]
    public class AddStageAttachmentRequest : AttachmentDataRequest
    {
        /// <summary>
        /// A message header, not a body member, like every id in the requests that derive from
        /// AttachmentDataRequest.
        /// </summary>
        [MessageHeader] public int StageId { get; set; }
    }

    [MessageContract]
    public class AddStageAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public StageAttachment StageAttachment { get; set; }
    }

    [MessageContract]
    public class DeleteStageAttachmentRequest
    {
        [MessageBodyMember] public int StageAttachmentId { get; set; }
    }

    [MessageContract]
    public class DeleteStageAttachmentResponse : AttachmentResponse
    {
    }

    [MessageContract]
    public class UpdateStageAttachmentRequest
    {
        [MessageBodyMember] public StageAttachment StageAttachment { get; set; }
    }

    [MessageContract]
    public class UpdateStageAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public StageAttachment StageAttachment { get; set; }
    }

    [MessageContract]
    public class UpdateStageAttachmentDataRequest : AttachmentDataRequest
    {
        [MessageHeader] public int StageAttachmentId { get; set; }
    }

    [MessageContract]
    public class UpdateStageAttachmentDataResponse : AttachmentResponse
    {
        [MessageBodyMember] public StageAttachment StageAttachment { get; set; }
    }

    [MessageContract]
    public class HasStageAttachmentsRequest
    {
        [MessageBodyMember] public int StageId { get; set; }
    }

    [MessageContract]
    public class HasStageAttachmentsResponse : AttachmentResponse
    {
        [MessageBodyMember] public bool HasAttachments { get; set; }
    }
}
