/*
 * Declares the WCF service for the attachments of resource objects, its ResourceObjectAttachment
 * data contract, and the request and response messages for each operation. Attachments can be read
 * singly, per resource object, or for many resource objects at once. They can be added, updated in
 * metadata or content, and deleted singly or per object, and a request can check whether any
 * exist. Upload requests derive from AttachmentDataRequest and send their ids as message headers.
 * Download requests derive from AttachmentRangeRequest. Every response derives from either
 * AttachmentResponse or AttachmentDataResponse.
 */
using System.Runtime.Serialization;
using System.ServiceModel;
using Jalbeno.WCF.AttachmentService.Contracts.DataContracts;
using Jalbeno.WCF.AttachmentService.Contracts.MessageContracts;

namespace Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts
{
    /// <summary>
    /// The attachments of resource objects.
    /// </summary>
    [ServiceContract]
    public interface IResourceObjectAttachmentService
    {
        [OperationContract]
        GetResourceObjectAttachmentResponse GetResourceObjectAttachment(GetResourceObjectAttachmentRequest request);

        /// <summary>
        /// Lists the attachments of one resource object. GetResourceObjectsAttachments below does
        /// the same for a set of objects.
        /// </summary>
        [OperationContract]
        GetResourceObjectAttachmentsResponse GetResourceObjectAttachments(GetResourceObjectAttachmentsRequest request);

        /// <summary>
        /// Batch form: one call returns the attachments of every id in
        /// GetResourceObjectsAttachmentsRequest.
        /// </summary>
        [OperationContract]
        GetResourceObjectsAttachmentsResponse GetResourceObjectsAttachments(GetResourceObjectsAttachmentsRequest request);

        [OperationContract]
        GetResourceObjectAttachmentDataResponse GetResourceObjectAttachmentData(GetResourceObjectAttachmentDataRequest request);

        [OperationContract]
        AddResourceObjectAttachmentResponse AddResourceObjectAttachment(AddResourceObjectAttachmentRequest request);

        [OperationContract]
        DeleteResourceObjectAttachmentResponse DeleteResourceObjectAttachment(DeleteResourceObjectAttachmentRequest request);

        /// <summary>
        /// Deletes by resource object id, so all of that object's attachments are targeted, unlike
        /// the single-id delete above.
        /// </summary>
        [OperationContract]
        DeleteResourceObjectAttachmentsResponse DeleteResourceObjectAttachments(DeleteResourceObjectAttachmentsRequest request);

        [OperationContract]
        UpdateResourceObjectAttachmentResponse UpdateResourceObjectAttachment(UpdateResourceObjectAttachmentRequest request);

        [OperationContract]
        UpdateResourceObjectAttachmentDataResponse UpdateResourceObjectAttachmentData(UpdateResourceObjectAttachmentDataRequest request);

        [OperationContract]
        HasResourceObjectAttachmentsResponse HasResourceObjectAttachments(HasResourceObjectAttachmentsRequest request);
    }
}

namespace Jalbeno.WCF.AttachmentService.Contracts.DataContracts
{
    /// <summary>
    /// Carries the owning resource object id, its own attachment id, a note and a sort value on top
    /// of AttachmentBase.
    /// </summary>
    [DataContract]
    public class ResourceObjectAttachment : AttachmentBase
    {
        [DataMember] public int ResourceObjectId { get; set; }
        [DataMember] public int ResourceObjectAttachmentId { get; set; }
        [DataMember] public string Note { get; set; }
        [DataMember] public int Sort { get; set; }
    }
}

namespace Jalbeno.WCF.AttachmentService.Contracts.MessageContracts
{
    [MessageContract]
    public class GetResourceObjectAttachmentRequest
    {
        [MessageBodyMember] public int ResourceObjectAttachmentId { get; set; }
    }

    [MessageContract]
    public class GetResourceObjectAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public ResourceObjectAttachment ResourceObjectAttachment { get; set; }
    }

    [MessageContract]
    public class GetResourceObjectAttachmentsRequest
    {
        [MessageBodyMember] public int ResourceObjectId { get; set; }
    }

    [MessageContract]
    public class GetResourceObjectAttachmentsResponse : AttachmentResponse
    {
        /// <summary>
        /// An array of attachments for the single ResourceObjectId in the request.
        /// </summary>
        [MessageBodyMember] public ResourceObjectAttachment[] ResourceObjectAttachments { get; set; }
    }

    [MessageContract]
    public class GetResourceObjectsAttachmentsRequest
    {
        /// <summary>
        /// Several object ids in one request. The response is a single flat array, so each item's
        /// ResourceObjectId shows which object it belongs to.
        /// </summary>
        [MessageBodyMember] public int[] ResourceObjectIds { get; set; }
    }

    [MessageContract]
    public class GetResourceObjectsAttachmentsResponse : AttachmentResponse
    {
        [MessageBodyMember] public ResourceObjectAttachment[] ResourceObjectAttachments { get; set; }
    }

    [MessageContract]
    public class GetResourceObjectAttachmentDataRequest : AttachmentRangeRequest
    {
        [MessageBodyMember] public int ResourceObjectAttachmentId { get; set; }
    }

    /// <summary>
    /// Has no members of its own and returns only what AttachmentDataResponse defines. Its type
    /// name still sets the default wrapper element.
    /// </summary>
    [MessageContract]
    public class GetResourceObjectAttachmentDataResponse : AttachmentDataResponse
    {
    }

    [MessageContract]
    public class AddResourceObjectAttachmentRequest : AttachmentDataRequest
    {
        /// <summary>
        /// Sent as a message header, like every id on the AttachmentDataRequest-derived requests
        /// here.
        /// </summary>
        [MessageHeader] public int ResourceObjectId { get; set; }
    }

    [MessageContract]
    public class AddResourceObjectAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public ResourceObjectAttachment ResourceObjectAttachment { get; set; }
    }

    [MessageContract]
    public class DeleteResourceObjectAttachmentRequest
    {
        [MessageBodyMember] public int ResourceObjectAttachmentId { get; set; }
    }

    [MessageContract]
    public class DeleteResourceObjectAttachmentResponse : AttachmentResponse
    {
    }

    [MessageContract]
    public class DeleteResourceObjectAttachmentsRequest
    {
        /// <summary>
        /// Identifies the resource object whose attachments are all deleted.
        /// </summary>
        [MessageBodyMember] public int ResourceObjectId { get; set; }
    }

    [MessageContract]
    public class DeleteResourceObjectAttachmentsResponse : AttachmentResponse
    {
    }

    [MessageContract]
    public class UpdateResourceObjectAttachmentRequest
    {
        /// <summary>
        /// The update takes the entire ResourceObjectAttachment, so the caller supplies every data
        /// member, not only the changed ones.
        /// </summary>
        [MessageBodyMember] public ResourceObjectAttachment ResourceObjectAttachment { get; set; }
    }

    [MessageContract]
    public class UpdateResourceObjectAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public ResourceObjectAttachment ResourceObjectAttachment { get; set; }
    }

    [MessageContract]
    public class UpdateResourceObjectAttachmentDataRequest : AttachmentDataRequest
    {
        /// <summary>
        /// Header id of the attachment whose content the upload replaces.
        /// </summary>
        [MessageHeader] public int ResourceObjectAttachmentId { get; set; }
    }

    [MessageContract]
    public class UpdateResourceObjectAttachmentDataResponse : AttachmentResponse
    {
        [MessageBodyMember] public ResourceObjectAttachment ResourceObjectAttachment { get; set; }
    }

    [MessageContract]
    public class HasResourceObjectAttachmentsRequest
    {
        [MessageBodyMember] public int ResourceObjectId { get; set; }
    }

    [MessageContract]
    public class HasResourceObjectAttachmentsResponse : AttachmentResponse
    {
        /// <summary>
        /// Reports whether the object has any attachment without transferring the list.
        /// </summary>
        [MessageBodyMember] public bool HasAttachments { get; set; }
    }
}
