/*
 * Declares the WCF service for the attachments of resource containers, its
 * ResourceContainerAttachment data contract, and the request and response messages of each
 * operation. Single attachments can be read, added, updated, deleted and checked for, and all
 * attachments of one container can be deleted at once. Content moves through
 * AttachmentRangeRequest and AttachmentDataRequest subclasses, with the ids of upload requests in
 * message headers. The thumbnail operation reuses GetResourceAttachmentDataResponse from the
 * resource contract. That ties this service to that type, so a change there reaches both services.
 */
using System.Runtime.Serialization;
using System.ServiceModel;
using Jalbeno.WCF.AttachmentService.Contracts.DataContracts;
using Jalbeno.WCF.AttachmentService.Contracts.MessageContracts;

namespace Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts
{
    /// <summary>
    /// The attachments of resource containers.
    /// </summary>
    [ServiceContract]
    public interface IResourceContainerAttachmentService
    {
        [OperationContract]
        GetResourceContainerAttachmentResponse GetResourceContainerAttachment(GetResourceContainerAttachmentRequest request);

        [OperationContract]
        GetResourceContainerAttachmentsResponse GetResourceContainerAttachments(GetResourceContainerAttachmentsRequest request);

        /// <summary>
        /// Downloads content through a request built on AttachmentRangeRequest. The metadata calls
        /// above never use that type.
        /// </summary>
        [OperationContract]
        GetResourceContainerAttachmentDataResponse GetResourceContainerAttachmentData(GetResourceContainerAttachmentDataRequest request);

        [OperationContract]
        AddResourceContainerAttachmentResponse AddResourceContainerAttachment(AddResourceContainerAttachmentRequest request);

        [OperationContract]
        DeleteResourceContainerAttachmentResponse DeleteResourceContainerAttachment(DeleteResourceContainerAttachmentRequest request);

        /// <summary>
        /// Deletes by container id, so it removes all of that container's attachments, where
        /// DeleteResourceContainerAttachment removes one.
        /// </summary>
        [OperationContract]
        DeleteResourceContainerAttachmentsResponse DeleteResourceContainerAttachments(DeleteResourceContainerAttachmentsRequest request);

        [OperationContract]
        UpdateResourceContainerAttachmentResponse UpdateResourceContainerAttachment(UpdateResourceContainerAttachmentRequest request);

        [OperationContract]
        UpdateResourceContainerAttachmentDataResponse UpdateResourceContainerAttachmentData(UpdateResourceContainerAttachmentDataRequest request);

        [OperationContract]
        HasResourceContainerAttachmentsResponse HasResourceContainerAttachments(HasResourceContainerAttachmentsRequest request);

        /// <summary>
        /// The response type is the resource service's GetResourceAttachmentDataResponse, not a
        /// container-specific one. The request type is declared at the end of the message contracts
        /// below.
        /// </summary>
        [OperationContract]
        GetResourceAttachmentDataResponse GetResourceContainerAttachmentThumbnailData(GetResourceContainerThumbnailDataRequest request);
    }
}

namespace Jalbeno.WCF.AttachmentService.Contracts.DataContracts
{
    /// <summary>
    /// Adds the container id, its own attachment id, a note, a sort value and an optional
    /// ResourceObjectContainerId to AttachmentBase.
    /// </summary>
    [DataContract]
    public class ResourceContainerAttachment : AttachmentBase
    {
        [DataMember] public int ResourceContainerId { get; set; }
        [DataMember] public int ResourceContainerAttachmentId { get; set; }
        [DataMember] public string Note { get; set; }
        [DataMember] public int Sort { get; set; }
        /// <summary>
        /// Nullable, so an attachment can be sent without this id. The other ids in this type are
        /// plain ints and always carry a value.
        /// </summary>
        [DataMember] public int? ResourceObjectContainerId { get; set; }
    }
}

namespace Jalbeno.WCF.AttachmentService.Contracts.MessageContracts
{
    [MessageContract]
    public class GetResourceContainerAttachmentRequest
    {
        [MessageBodyMember] public int ResourceContainerAttachmentId { get; set; }
    }

    [MessageContract]
    public class GetResourceContainerAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public ResourceContainerAttachment ResourceContainerAttachment { get; set; }
    }

    [MessageContract]
    public class GetResourceContainerAttachmentsRequest
    {
        [MessageBodyMember] public int ResourceContainerId { get; set; }
    }

    [MessageContract]
    public class GetResourceContainerAttachmentsResponse : AttachmentResponse
    {
        [MessageBodyMember] public ResourceContainerAttachment[] ResourceContainerAttachments { get; set; }
    }

    [MessageContract]
    public class GetResourceContainerAttachmentDataRequest : AttachmentRangeRequest
    {
        [MessageBodyMember] public int ResourceContainerAttachmentId { get; set; }
    }

    /// <summary>
    /// Has no members of its own and returns only what AttachmentDataResponse defines. By default
    /// its class name still sets the message wrapper element.
    /// </summary>
    [MessageContract]
    public class GetResourceContainerAttachmentDataResponse : AttachmentDataResponse
    {
    }

    [MessageContract]
    public class AddResourceContainerAttachmentRequest : AttachmentDataRequest
    {
        /// <summary>
        /// The target container is a message header, as in the other upload requests here, and is
        /// never a body member.
        /// </summary>
        [MessageHeader] public int ResourceContainerId { get; set; }
    }

    [MessageContract]
    public class AddResourceContainerAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public ResourceContainerAttachment ResourceContainerAttachment { get; set; }
    }

    [MessageContract]
    public class DeleteResourceContainerAttachmentRequest
    {
        [MessageBodyMember] public int ResourceContainerAttachmentId { get; set; }
    }

    [MessageContract]
    public class DeleteResourceContainerAttachmentResponse : AttachmentResponse
    {
    }

    [MessageContract]
    public class DeleteResourceContainerAttachmentsRequest
    {
        /// <summary>
        /// A container id: every attachment of that container is targeted.
        /// </summary>
        [MessageBodyMember] public int ResourceContainerId { get; set; }
    }

    [MessageContract]
    public class DeleteResourceContainerAttachmentsResponse : AttachmentResponse
    {
    }

    [MessageContract]
    public class UpdateResourceContainerAttachmentRequest
    {
        /// <summary>
        /// The update sends the whole ResourceContainerAttachment, so a null
        /// ResourceObjectContainerId is transmitted as part of it.
        /// </summary>
        [MessageBodyMember] public ResourceContainerAttachment ResourceContainerAttachment { get; set; }
    }

    [MessageContract]
    public class UpdateResourceContainerAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public ResourceContainerAttachment ResourceContainerAttachment { get; set; }
    }

    [MessageContract]
    public class UpdateResourceContainerAttachmentDataRequest : AttachmentDataRequest
    {
        /// <summary>
        /// Header id of the attachment whose content is replaced. It is read together with whatever
        /// AttachmentDataRequest carries.
        /// </summary>
        [MessageHeader] public int ResourceContainerAttachmentId { get; set; }
    }

    [MessageContract]
    public class UpdateResourceContainerAttachmentDataResponse : AttachmentResponse
    {
        [MessageBodyMember] public ResourceContainerAttachment ResourceContainerAttachment { get; set; }
    }

    [MessageContract]
    public class HasResourceContainerAttachmentsRequest
    {
        [MessageBodyMember] public int ResourceContainerId { get; set; }
    }

    [MessageContract]
    public class HasResourceContainerAttachmentsResponse : AttachmentResponse
    {
        [MessageBodyMember] public bool HasAttachments { get; set; }
    }

    /// <summary>
    /// The name leaves out "Attachment", yet it addresses one attachment through
    /// ResourceContainerAttachmentId. Like the resource thumbnail request, it builds on
    /// AttachmentThumbnailRequest.
    /// </summary>
    [MessageContract]
    public class GetResourceContainerThumbnailDataRequest : AttachmentThumbnailRequest
    {
        [MessageBodyMember] public int ResourceContainerAttachmentId { get; set; }
    }
}
