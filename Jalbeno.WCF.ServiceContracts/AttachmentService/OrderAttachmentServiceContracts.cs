/*
 * Declares the WCF contract for order attachments: the service interface, the OrderAttachment
 * record and a request and response message per operation. OrderId keys the operations that act on
 * the whole set (list, presence check, add, delete all), and OrderAttachmentId keys those that act
 * on one attachment. A caller takes the OrderAttachmentId from the Add or list reply before
 * calling the per-attachment operations. Metadata is updated by sending the whole record, while
 * content moves through separate data operations.
 */
using System.Runtime.Serialization;
using System.ServiceModel;
using Jalbeno.WCF.AttachmentService.Contracts.DataContracts;
using Jalbeno.WCF.AttachmentService.Contracts.MessageContracts;

namespace Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts
{
    /// <summary>
    /// The attachments of orders.
    /// </summary>
    [ServiceContract]
    public interface IOrderAttachmentService
    {
        /// <summary>
        /// Reads one record by OrderAttachmentId.
        /// </summary>
        [OperationContract]
        GetOrderAttachmentResponse GetOrderAttachment(GetOrderAttachmentRequest request);

        /// <summary>
        /// Lists the attachments of one order.
        /// </summary>
        [OperationContract]
        GetOrderAttachmentsResponse GetOrderAttachments(GetOrderAttachmentsRequest request);

        /// <summary>
        /// Downloads content through a request based on AttachmentRangeRequest.
        /// </summary>
        [OperationContract]
        GetOrderAttachmentDataResponse GetOrderAttachmentData(GetOrderAttachmentDataRequest request);

        /// <summary>
        /// Adds an attachment to an order and returns the new record.
        /// </summary>
        [OperationContract]
        AddOrderAttachmentResponse AddOrderAttachment(AddOrderAttachmentRequest request);

        /// <summary>
        /// Deletes one attachment by its id.
        /// </summary>
        [OperationContract]
        DeleteOrderAttachmentResponse DeleteOrderAttachment(DeleteOrderAttachmentRequest request);

        /// <summary>
        /// Deletes all attachments of an order in one call.
        /// </summary>
        [OperationContract]
        DeleteOrderAttachmentsResponse DeleteOrderAttachments(DeleteOrderAttachmentsRequest request);

        /// <summary>
        /// Updates metadata from a full record.
        /// </summary>
        [OperationContract]
        UpdateOrderAttachmentResponse UpdateOrderAttachment(UpdateOrderAttachmentRequest request);

        /// <summary>
        /// Replaces content and returns the updated record.
        /// </summary>
        [OperationContract]
        UpdateOrderAttachmentDataResponse UpdateOrderAttachmentData(UpdateOrderAttachmentDataRequest request);

        [OperationContract]
        HasOrderAttachmentsResponse HasOrderAttachments(HasOrderAttachmentsRequest request);
    }
}

namespace Jalbeno.WCF.AttachmentService.Contracts.DataContracts
{
    /// <summary>
    /// Extends AttachmentBase with OrderId, OrderAttachmentId, Note and Sort.
    /// </summary>
    [DataContract]
    public class OrderAttachment : AttachmentBase
    {
        [DataMember] public int OrderId { get; set; }
        [DataMember] public int OrderAttachmentId { get; set; }
        [DataMember] public string Note { get; set; }
        /// <summary>
        /// Int default applies, so an unset value is 0.
        /// </summary>
        [DataMember] public int Sort { get; set; }
    }
}

namespace Jalbeno.WCF.AttachmentService.Contracts.MessageContracts
{
    [MessageContract]
    public class GetOrderAttachmentRequest
    {
        [MessageBodyMember] public int OrderAttachmentId { get; set; }
    }

    [MessageContract]
    public class GetOrderAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public OrderAttachment OrderAttachment { get; set; }
    }

    [MessageContract]
    public class GetOrderAttachmentsRequest
    {
        [MessageBodyMember] public int OrderId { get; set; }
    }

    [MessageContract]
    public class GetOrderAttachmentsResponse : AttachmentResponse
    {
        [MessageBodyMember] public OrderAttachment[] OrderAttachments { get; set; }
    }

    [MessageContract]
    public class GetOrderAttachmentDataRequest : AttachmentRangeRequest
    {
        [MessageBodyMember] public int OrderAttachmentId { get; set; }
    }

    [MessageContract]
    public class GetOrderAttachmentDataResponse : AttachmentDataResponse
    {
    }

    [MessageContract]
    public class AddOrderAttachmentRequest : AttachmentDataRequest
    {
        /// <summary>
        /// Sent as a header so the body stays as AttachmentDataRequest defines it.
        /// </summary>
        [MessageHeader] public int OrderId { get; set; }
    }

    [MessageContract]
    public class AddOrderAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public OrderAttachment OrderAttachment { get; set; }
    }

    [MessageContract]
    public class DeleteOrderAttachmentRequest
    {
        [MessageBodyMember] public int OrderAttachmentId { get; set; }
    }

    [MessageContract]
    public class DeleteOrderAttachmentResponse : AttachmentResponse
    {
    }

    /// <summary>
    /// Carries only the parent OrderId.
    /// </summary>
    [MessageContract]
    public class DeleteOrderAttachmentsRequest
    {
        [MessageBodyMember] public int OrderId { get; set; }
    }

    [MessageContract]
    public class DeleteOrderAttachmentsResponse : AttachmentResponse
    {
    }

    [MessageContract]
    public class UpdateOrderAttachmentRequest
    {
        [MessageBodyMember] public OrderAttachment OrderAttachment { get; set; }
    }

    [MessageContract]
    public class UpdateOrderAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public OrderAttachment OrderAttachment { get; set; }
    }

    [MessageContract]
    public class UpdateOrderAttachmentDataRequest : AttachmentDataRequest
    {
        /// <summary>
        /// The attachment whose content is replaced is named in the header.
        /// </summary>
        [MessageHeader] public int OrderAttachmentId { get; set; }
    }

    [MessageContract]
    public class UpdateOrderAttachmentDataResponse : AttachmentResponse
    {
        [MessageBodyMember] public OrderAttachment OrderAttachment { get; set; }
    }

    [MessageContract]
    public class HasOrderAttachmentsRequest
    {
        [MessageBodyMember] public int OrderId { get; set; }
    }

    [MessageContract]
    public class HasOrderAttachmentsResponse : AttachmentResponse
    {
        /// <summary>
        /// False by default.
        /// </summary>
        [MessageBodyMember] public bool HasAttachments { get; set; }
    }
}
