/*
 * Declares the template attachment service: its WCF operations, the TemplateAttachment record, and
 * the request and response messages. Unlike the sibling attachment contracts, every type here sits
 * in the ServiceContracts namespace, so code that uses TemplateAttachment or these messages
 * imports that namespace. There is no list operation: an attachment is read by
 * TemplateAttachmentId, and HasTemplateAttachments tells only whether a template has any. Add and
 * content-update requests derive from AttachmentDataRequest and send their id as a message header.
 */
using System.Runtime.Serialization;
using System.ServiceModel;
using Jalbeno.WCF.AttachmentService.Contracts.DataContracts;
using Jalbeno.WCF.AttachmentService.Contracts.MessageContracts;

namespace Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts
{
    /// <summary>
    /// The attachments of templates (their files).
    /// </summary>
    [ServiceContract]
    public interface ITemplateAttachmentService
    {
        /// <summary>
        /// Returns the record without content; GetTemplateAttachmentData reads the content.
        /// </summary>
        [OperationContract]
        GetTemplateAttachmentResponse GetTemplateAttachment(GetTemplateAttachmentRequest request);

        /// <summary>
        /// Its request derives from AttachmentRangeRequest and adds TemplateAttachmentId, so
        /// whatever that base adds applies to the returned content.
        /// </summary>
        [OperationContract]
        GetTemplateAttachmentDataResponse GetTemplateAttachmentData(GetTemplateAttachmentDataRequest request);

        /// <summary>
        /// The response carries the added record, with the TemplateAttachmentId that later calls
        /// take.
        /// </summary>
        [OperationContract]
        AddTemplateAttachmentResponse AddTemplateAttachment(AddTemplateAttachmentRequest request);

        [OperationContract]
        DeleteTemplateAttachmentResponse DeleteTemplateAttachment(DeleteTemplateAttachmentRequest request);

        [OperationContract]
        UpdateTemplateAttachmentResponse UpdateTemplateAttachment(UpdateTemplateAttachmentRequest request);

        [OperationContract]
        UpdateTemplateAttachmentDataResponse UpdateTemplateAttachmentData(UpdateTemplateAttachmentDataRequest request);

        [OperationContract]
        HasTemplateAttachmentsResponse HasTemplateAttachments(HasTemplateAttachmentsRequest request);
    }

    /// <summary>
    /// Unlike the stage, tour and travel step records, it has no Note or Sort. Besides what
    /// AttachmentBase holds, it has only the owning template's id and its own id.
    /// </summary>
    [DataContract]
    public class TemplateAttachment : AttachmentBase
    {
        [DataMember] public int TemplateId { get; set; }
        [DataMember] public int TemplateAttachmentId { get; set; }
    }

    [MessageContract]
    public class GetTemplateAttachmentRequest
    {
        [MessageBodyMember] public int TemplateAttachmentId { get; set; }
    }

    [MessageContract]
    public class GetTemplateAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public TemplateAttachment TemplateAttachment { get; set; }
    }

    [MessageContract]
    public class GetTemplateAttachmentDataRequest : AttachmentRangeRequest
    {
        [MessageBodyMember] public int TemplateAttachmentId { get; set; }
    }

    [MessageContract]
    public class GetTemplateAttachmentDataResponse : AttachmentDataResponse
    {
    }

    [MessageContract]
    public class AddTemplateAttachmentRequest : AttachmentDataRequest
    {
        /// <summary>
        /// The owning template's id, sent as a message header, not in the body.
        /// </summary>
        [MessageHeader] public int TemplateId { get; set; }
    }

    [MessageContract]
    public class AddTemplateAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public TemplateAttachment TemplateAttachment { get; set; }
    }

    [MessageContract]
    public class DeleteTemplateAttachmentRequest
    {
        [MessageBodyMember] public int TemplateAttachmentId { get; set; }
    }

    [MessageContract]
    public class DeleteTemplateAttachmentResponse : AttachmentResponse
    {
    }

    [MessageContract]
    public class UpdateTemplateAttachmentRequest
    {
        [MessageBodyMember] public TemplateAttachment TemplateAttachment { get; set; }
    }

    [MessageContract]
    public class UpdateTemplateAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public TemplateAttachment TemplateAttachment { get; set; }
    }

    [MessageContract]
    public class UpdateTemplateAttachmentDataRequest : AttachmentDataRequest
    {
        /// <summary>
        /// A header naming the attachment whose content this request replaces.
        /// </summary>
        [MessageHeader] public int TemplateAttachmentId { get; set; }
    }

    [MessageContract]
    public class UpdateTemplateAttachmentDataResponse : AttachmentResponse
    {
        [MessageBodyMember] public TemplateAttachment TemplateAttachment { get; set; }
    }

    [MessageContract]
    public class HasTemplateAttachmentsRequest
    {
        [MessageBodyMember] public int TemplateId { get; set; }
    }

    [MessageContract]
    public class HasTemplateAttachmentsResponse : AttachmentResponse
    {
        [MessageBodyMember] public bool HasAttachments { get; set; }
    }
}
