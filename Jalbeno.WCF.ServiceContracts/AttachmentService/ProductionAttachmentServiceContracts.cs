/*
 * Defines the WCF contract for reading, adding, changing and deleting the attachments of
 * productions, along with the ProductionAttachment data contract and one request and one response
 * message per operation. Every response except the data download derives from AttachmentResponse,
 * and the data download response derives from AttachmentDataResponse. Calls that only touch
 * metadata put their ids in the message body. The two calls that carry file content derive from
 * AttachmentDataRequest and put their ids in message headers. ProductionAttachment is returned by
 * the get, add and update calls and is sent back in whole through UpdateProductionAttachment.
 */
using System.Runtime.Serialization;
using System.ServiceModel;
using Jalbeno.WCF.AttachmentService.Contracts.DataContracts;
using Jalbeno.WCF.AttachmentService.Contracts.MessageContracts;

namespace Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts
{
    /// <summary>
    /// The attachments of productions.
    /// </summary>
    [ServiceContract]
    public interface IProductionAttachmentService
    {
        /// <summary>
        /// With message contracts an operation may take only its single request type, so any new
        /// input must become a member of the request class, not a second parameter.
        /// </summary>
        [OperationContract]
        GetProductionAttachmentResponse GetProductionAttachment(GetProductionAttachmentRequest request);

        [OperationContract]
        GetProductionAttachmentsResponse GetProductionAttachments(GetProductionAttachmentsRequest request);

        /// <summary>
        /// Reads the attachments of several productions in one round trip. The plural "Productions"
        /// in the name is the only thing that tells it apart from GetProductionAttachments.
        /// </summary>
        [OperationContract]
        GetProductionsAttachmentsResponse GetProductionsAttachments(GetProductionsAttachmentsRequest request);

        /// <summary>
        /// Content is fetched through its own request and response types, built on
        /// AttachmentRangeRequest and AttachmentDataResponse, so it is kept apart from the metadata
        /// calls above.
        /// </summary>
        [OperationContract]
        GetProductionAttachmentDataResponse GetProductionAttachmentData(GetProductionAttachmentDataRequest request);

        [OperationContract]
        AddProductionAttachmentResponse AddProductionAttachment(AddProductionAttachmentRequest request);

        [OperationContract]
        DeleteProductionAttachmentResponse DeleteProductionAttachment(DeleteProductionAttachmentRequest request);

        [OperationContract]
        UpdateProductionAttachmentResponse UpdateProductionAttachment(UpdateProductionAttachmentRequest request);

        /// <summary>
        /// Replaces the content of an existing attachment, named by the header id in
        /// UpdateProductionAttachmentDataRequest, and answers with that attachment's metadata, not
        /// its data.
        /// </summary>
        [OperationContract]
        UpdateProductionAttachmentDataResponse UpdateProductionAttachmentData(UpdateProductionAttachmentDataRequest request);

        [OperationContract]
        HasProductionAttachmentsResponse HasProductionAttachments(HasProductionAttachmentsRequest request);
    }
}

namespace Jalbeno.WCF.AttachmentService.Contracts.DataContracts
{
    /// <summary>
    /// DataMember names default to the property names, so renaming a property changes the
    /// serialized element and breaks clients built against the earlier contract.
    /// </summary>
    [DataContract]
    public class ProductionAttachment : AttachmentBase
    {
        [DataMember] public int ProductionId { get; set; }
        [DataMember] public int ProductionAttachmentId { get; set; }
        [DataMember] public string Note { get; set; }
        [DataMember] public int Sort { get; set; }
        /// <summary>
        /// Both ids are nullable, so an attachment may be sent with no owner or no category, and
        /// null stays distinct from zero.
        /// </summary>
        [DataMember] public int? OwnerId { get; set; }
        [DataMember] public int? CategoryId { get; set; }
    }
}

namespace Jalbeno.WCF.AttachmentService.Contracts.MessageContracts
{
    [MessageContract]
    public class GetProductionAttachmentRequest
    {
        [MessageBodyMember] public int ProductionAttachmentId { get; set; }
    }

    [MessageContract]
    public class GetProductionAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public ProductionAttachment ProductionAttachment { get; set; }
    }

    [MessageContract]
    public class GetProductionAttachmentsRequest
    {
        [MessageBodyMember] public int ProductionId { get; set; }
    }

    [MessageContract]
    public class GetProductionAttachmentsResponse : AttachmentResponse
    {
        [MessageBodyMember] public ProductionAttachment[] ProductionAttachments { get; set; }
    }

    [MessageContract]
    public class GetProductionsAttachmentsRequest
    {
        /// <summary>
        /// The matching response holds one flat array for all the requested ids, so callers must
        /// group the items by each item's ProductionId.
        /// </summary>
        [MessageBodyMember] public int[] ProductionIds { get; set; }
    }

    [MessageContract]
    public class GetProductionsAttachmentsResponse : AttachmentResponse
    {
        [MessageBodyMember] public ProductionAttachment[] ProductionAttachments { get; set; }
    }

    [MessageContract]
    public class GetProductionAttachmentDataRequest : AttachmentRangeRequest
    {
        [MessageBodyMember] public int ProductionAttachmentId { get; set; }
    }

    [MessageContract]
    public class GetProductionAttachmentDataResponse : AttachmentDataResponse
    {
    }

    [MessageContract]
    public class AddProductionAttachmentRequest : AttachmentDataRequest
    {
        /// <summary>
        /// These ids are headers, not body members, as in every AttachmentDataRequest-derived type
        /// here. OwnerId may be null, which sends no owner.
        /// </summary>
        [MessageHeader] public int ProductionId { get; set; }
        [MessageHeader] public int? OwnerId { get; set; }
    }

    [MessageContract]
    public class AddProductionAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public ProductionAttachment ProductionAttachment { get; set; }
    }

    [MessageContract]
    public class DeleteProductionAttachmentRequest
    {
        [MessageBodyMember] public int ProductionAttachmentId { get; set; }
    }

    [MessageContract]
    public class DeleteProductionAttachmentResponse : AttachmentResponse
    {
    }

    [MessageContract]
    public class UpdateProductionAttachmentRequest
    {
        /// <summary>
        /// The whole ProductionAttachment travels in the body, so the update sends every data
        /// member, including ProductionId and ProductionAttachmentId.
        /// </summary>
        [MessageBodyMember] public ProductionAttachment ProductionAttachment { get; set; }
    }

    [MessageContract]
    public class UpdateProductionAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public ProductionAttachment ProductionAttachment { get; set; }
    }

    [MessageContract]
    public class UpdateProductionAttachmentDataRequest : AttachmentDataRequest
    {
        [MessageHeader] public int ProductionAttachmentId { get; set; }
    }

    [MessageContract]
    public class UpdateProductionAttachmentDataResponse : AttachmentResponse
    {
        [MessageBodyMember] public ProductionAttachment ProductionAttachment { get; set; }
    }

    [MessageContract]
    public class HasProductionAttachmentsRequest
    {
        [MessageBodyMember] public int ProductionId { get; set; }
    }

    [MessageContract]
    public class HasProductionAttachmentsResponse : AttachmentResponse
    {
        /// <summary>
        /// Tells the caller whether the production has any attachment without sending the list
        /// itself.
        /// </summary>
        [MessageBodyMember] public bool HasAttachments { get; set; }
    }
}
