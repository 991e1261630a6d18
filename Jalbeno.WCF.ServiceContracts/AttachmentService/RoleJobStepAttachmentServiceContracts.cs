/*
 * Declares the WCF service for the attachments of role job steps, its RoleJobStepAttachment data
 * contract, and the request and response messages of each operation. Single attachments can be
 * read, added, updated and deleted, and every attachment of one job step can be listed, deleted or
 * checked for. Calls that move content use AttachmentRangeRequest or AttachmentDataRequest
 * subclasses. Uploads name their target in message headers, while the remaining requests carry ids
 * as body members.
 */
using System.Runtime.Serialization;
using System.ServiceModel;
using Jalbeno.WCF.AttachmentService.Contracts.DataContracts;
using Jalbeno.WCF.AttachmentService.Contracts.MessageContracts;

namespace Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts
{
    /// <summary>
    /// The attachments of job steps of roles.
    /// </summary>
    [ServiceContract]
    public interface IRoleJobStepAttachmentService
    {
        /// <summary>
        /// Each operation takes one message-contract request and returns one response, so new
        /// inputs become request members rather than extra parameters.
        /// </summary>
        [OperationContract]
        GetRoleJobStepAttachmentResponse GetRoleJobStepAttachment(GetRoleJobStepAttachmentRequest request);

        [OperationContract]
        GetRoleJobStepAttachmentsResponse GetRoleJobStepAttachments(GetRoleJobStepAttachmentsRequest request);

        /// <summary>
        /// Downloads content through AttachmentRangeRequest, apart from the metadata reads above.
        /// </summary>
        [OperationContract]
        GetRoleJobStepAttachmentDataResponse GetRoleJobStepAttachmentData(GetRoleJobStepAttachmentDataRequest request);

        [OperationContract]
        AddRoleJobStepAttachmentResponse AddRoleJobStepAttachment(AddRoleJobStepAttachmentRequest request);

        [OperationContract]
        DeleteRoleJobStepAttachmentResponse DeleteRoleJobStepAttachment(DeleteRoleJobStepAttachmentRequest request);

        /// <summary>
        /// Takes a job step id and targets all attachments of that step.
        /// DeleteRoleJobStepAttachment takes one attachment id instead.
        /// </summary>
        [OperationContract]
        DeleteRoleJobStepAttachmentsResponse DeleteRoleJobStepAttachments(DeleteRoleJobStepAttachmentsRequest request);

        [OperationContract]
        UpdateRoleJobStepAttachmentResponse UpdateRoleJobStepAttachment(UpdateRoleJobStepAttachmentRequest request);

        [OperationContract]
        UpdateRoleJobStepAttachmentDataResponse UpdateRoleJobStepAttachmentData(UpdateRoleJobStepAttachmentDataRequest request);

        [OperationContract]
        HasRoleJobStepAttachmentsResponse HasRoleJobStepAttachments(HasRoleJobStepAttachmentsRequest request);
    }
}

namespace Jalbeno.WCF.AttachmentService.Contracts.DataContracts
{
    /// <summary>
    /// Holds the job step id, its own attachment id, a note and a sort value in addition to
    /// AttachmentBase.
    /// </summary>
    [DataContract]
    public class RoleJobStepAttachment : AttachmentBase
    {
        [DataMember] public int RoleJobStepId { get; set; }
        [DataMember] public int RoleJobStepAttachmentId { get; set; }
        [DataMember] public string Note { get; set; }
        [DataMember] public int Sort { get; set; }
    }
}

namespace Jalbeno.WCF.AttachmentService.Contracts.MessageContracts
{
    [MessageContract]
    public class GetRoleJobStepAttachmentRequest
    {
        [MessageBodyMember] public int RoleJobStepAttachmentId { get; set; }
    }

    [MessageContract]
    public class GetRoleJobStepAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public RoleJobStepAttachment RoleJobStepAttachment { get; set; }
    }

    [MessageContract]
    public class GetRoleJobStepAttachmentsRequest
    {
        [MessageBodyMember] public int RoleJobStepId { get; set; }
    }

    [MessageContract]
    public class GetRoleJobStepAttachmentsResponse : AttachmentResponse
    {
        [MessageBodyMember] public RoleJobStepAttachment[] RoleJobStepAttachments { get; set; }
    }

    [MessageContract]
    public class GetRoleJobStepAttachmentDataRequest : AttachmentRangeRequest
    {
        [MessageBodyMember] public int RoleJobStepAttachmentId { get; set; }
    }

    /// <summary>
    /// Has no members of its own; all data comes from AttachmentDataResponse, while the wrapper
    /// element still defaults to this class name.
    /// </summary>
    [MessageContract]
    public class GetRoleJobStepAttachmentDataResponse : AttachmentDataResponse
    {
    }

    [MessageContract]
    public class AddRoleJobStepAttachmentRequest : AttachmentDataRequest
    {
        /// <summary>
        /// A header, not a body member, matching the other AttachmentDataRequest-derived requests.
        /// </summary>
        [MessageHeader] public int RoleJobStepId { get; set; }
    }

    [MessageContract]
    public class AddRoleJobStepAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public RoleJobStepAttachment RoleJobStepAttachment { get; set; }
    }

    [MessageContract]
    public class DeleteRoleJobStepAttachmentRequest
    {
        [MessageBodyMember] public int RoleJobStepAttachmentId { get; set; }
    }

    [MessageContract]
    public class DeleteRoleJobStepAttachmentResponse : AttachmentResponse
    {
    }

    [MessageContract]
    public class DeleteRoleJobStepAttachmentsRequest
    {
        [MessageBodyMember] public int RoleJobStepId { get; set; }
    }

    [MessageContract]
    public class DeleteRoleJobStepAttachmentsResponse : AttachmentResponse
    {
    }

    [MessageContract]
    public class UpdateRoleJobStepAttachmentRequest
    {
        /// <summary>
        /// The whole RoleJobStepAttachment is sent, including RoleJobStepId and
        /// RoleJobStepAttachmentId.
        /// </summary>
        [MessageBodyMember] public RoleJobStepAttachment RoleJobStepAttachment { get; set; }
    }

    [MessageContract]
    public class UpdateRoleJobStepAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public RoleJobStepAttachment RoleJobStepAttachment { get; set; }
    }

    [MessageContract]
    public class UpdateRoleJobStepAttachmentDataRequest : AttachmentDataRequest
    {
        /// <summary>
        /// Header id of the attachment whose content is replaced.
        /// </summary>
        [MessageHeader] public int RoleJobStepAttachmentId { get; set; }
    }

    [MessageContract]
    public class UpdateRoleJobStepAttachmentDataResponse : AttachmentResponse
    {
        [MessageBodyMember] public RoleJobStepAttachment RoleJobStepAttachment { get; set; }
    }

    [MessageContract]
    public class HasRoleJobStepAttachmentsRequest
    {
        [MessageBodyMember] public int RoleJobStepId { get; set; }
    }

    [MessageContract]
    public class HasRoleJobStepAttachmentsResponse : AttachmentResponse
    {
        /// <summary>
        /// True or false for the job step named in the request, without sending the attachments
        /// themselves.
        /// </summary>
        [MessageBodyMember] public bool HasAttachments { get; set; }
    }
}
