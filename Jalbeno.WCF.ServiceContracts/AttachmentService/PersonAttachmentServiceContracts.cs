/*
 * Declares the WCF contract for person attachments, the richest of the attachment contracts: a
 * service interface, the PersonAttachment record and a request and response message per operation.
 * Besides the usual get, list, download, add, delete and update operations, it can list
 * attachments of several persons at once, fetch thumbnail content and merge the attachments of two
 * persons. List requests accept optional SpecialPictureUsage and CategoryId values alongside the
 * person ids. Add returns the record whose PersonAttachmentId the single-attachment operations
 * take.
 */
using System.Runtime.Serialization;
using System.ServiceModel;
using Jalbeno.WCF.AttachmentService.Contracts.DataContracts;
using Jalbeno.WCF.AttachmentService.Contracts.MessageContracts;

namespace Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts
{
    /// <summary>
    /// The attachments of persons.
    /// </summary>
    [ServiceContract]
    public interface IPersonAttachmentService
    {
        [OperationContract]
        GetPersonAttachmentResponse GetPersonAttachment(GetPersonAttachmentRequest request);

        /// <summary>
        /// Lists the attachments of one person; the request can also carry a picture usage and a
        /// category.
        /// </summary>
        [OperationContract]
        GetPersonAttachmentsResponse GetPersonAttachments(GetPersonAttachmentsRequest request);

        /// <summary>
        /// Same as the single-person list but takes an array of PersonIds, so one call covers
        /// several persons, e.g. ids 3 and 7.
        /// </summary>
        [OperationContract]
        GetPersonsAttachmentsResponse GetPersonsAttachments(GetPersonsAttachmentsRequest request);

        /// <summary>
        /// Downloads full content; the request extends AttachmentRangeRequest.
        /// </summary>
        [OperationContract]
        GetPersonAttachmentDataResponse GetPersonAttachmentData(GetPersonAttachmentDataRequest request);

        /// <summary>
        /// Fetches thumbnail content; it reuses GetPersonAttachmentDataResponse, so callers read
        /// the thumbnail exactly as they read full content.
        /// </summary>
        [OperationContract]
        GetPersonAttachmentDataResponse GetPersonAttachmentThumbnailData(GetPersonAttachmentThumbnailDataRequest request);

        /// <summary>
        /// Adds an attachment for a PersonId, optionally with an OwnerId.
        /// </summary>
        [OperationContract]
        AddPersonAttachmentResponse AddPersonAttachment(AddPersonAttachmentRequest request);

        /// <summary>
        /// Deletes one attachment; there is no delete-all for a person in this contract.
        /// </summary>
        [OperationContract]
        DeletePersonAttachmentResponse DeletePersonAttachment(DeletePersonAttachmentRequest request);

        [OperationContract]
        UpdatePersonAttachmentResponse UpdatePersonAttachment(UpdatePersonAttachmentRequest request);

        [OperationContract]
        UpdatePersonAttachmentDataResponse UpdatePersonAttachmentData(UpdatePersonAttachmentDataRequest request);

        [OperationContract]
        HasPersonAttachmentsResponse HasPersonAttachments(HasPersonAttachmentsRequest request);

        /// <summary>
        /// Takes two person ids, NotMergedPersonId and PersonId; the reply carries only what
        /// AttachmentResponse defines.
        /// </summary>
        [OperationContract]
        MergePersonAttachmentResponse MergePersons(MergePersonAttachmentRequest request);
    }
}

namespace Jalbeno.WCF.AttachmentService.Contracts.DataContracts
{
    /// <summary>
    /// Adds to AttachmentBase the person and attachment ids, an owner, an optional category, a
    /// picture usage, a note, a public permission and a sort order.
    /// </summary>
    [DataContract]
    public class PersonAttachment : AttachmentBase
    {
        [DataMember] public int PersonId { get; set; }
        [DataMember] public int PersonAttachmentId { get; set; }
        /// <summary>
        /// Not nullable here, so a record always holds a value, 0 if unset, while the Add request
        /// treats the owner as optional.
        /// </summary>
        [DataMember] public int OwnerId { get; set; }
        /// <summary>
        /// Nullable, so an attachment can have no category.
        /// </summary>
        [DataMember] public int? CategoryId { get; set; }
        [DataMember] public SpecialPictureUsage PictureUsage { get; set; }
        [DataMember] public string Note { get; set; }
        [DataMember] public PublicPermission PublicPermission { get; set; }
        [DataMember] public int Sort { get; set; }
    }
}

namespace Jalbeno.WCF.AttachmentService.Contracts.MessageContracts
{
    [MessageContract]
    public class GetPersonAttachmentRequest
    {
        [MessageBodyMember] public int PersonAttachmentId { get; set; }
    }

    [MessageContract]
    public class GetPersonAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public PersonAttachment PersonAttachment { get; set; }
    }

    [MessageContract]
    public class GetPersonAttachmentsRequest
    {
        [MessageBodyMember] public int PersonId { get; set; }
        /// <summary>
        /// Both optional values are nullable and can be left out, whereas PersonId always has a
        /// value, 0 when unset.
        /// </summary>
        [MessageBodyMember] public SpecialPictureUsage? SpecialPictureUsage { get; set; }
        [MessageBodyMember] public int? CategoryId { get; set; }
    }

    [MessageContract]
    public class GetPersonAttachmentsResponse : AttachmentResponse
    {
        [MessageBodyMember] public PersonAttachment[] PersonAttachments { get; set; }
    }

    [MessageContract]
    public class GetPersonsAttachmentsRequest
    {
        /// <summary>
        /// An array of ids; the other members match the single-person request.
        /// </summary>
        [MessageBodyMember] public int[] PersonIds { get; set; }
        [MessageBodyMember] public SpecialPictureUsage? SpecialPictureUsage { get; set; }
        [MessageBodyMember] public int? CategoryId { get; set; }
    }

    [MessageContract]
    public class GetPersonsAttachmentsResponse : AttachmentResponse
    {
        [MessageBodyMember] public PersonAttachment[] PersonAttachments { get; set; }
    }

    [MessageContract]
    public class GetPersonAttachmentDataRequest : AttachmentRangeRequest
    {
        [MessageBodyMember] public int PersonAttachmentId { get; set; }
    }

    [MessageContract]
    public class GetPersonAttachmentDataResponse : AttachmentDataResponse
    {
    }

    /// <summary>
    /// Builds on AttachmentThumbnailRequest instead of AttachmentRangeRequest and adds the
    /// attachment id.
    /// </summary>
    [MessageContract]
    public class GetPersonAttachmentThumbnailDataRequest : AttachmentThumbnailRequest
    {
        [MessageBodyMember] public int PersonAttachmentId { get; set; }
    }

    [MessageContract]
    public class AddPersonAttachmentRequest : AttachmentDataRequest
    {
        /// <summary>
        /// Both ids go in SOAP headers; OwnerId is nullable, so the caller may omit it.
        /// </summary>
        [MessageHeader] public int PersonId { get; set; }
        [MessageHeader] public int? OwnerId { get; set; }
    }

    [MessageContract]
    public class AddPersonAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public PersonAttachment PersonAttachment { get; set; }
    }

    [MessageContract]
    public class DeletePersonAttachmentRequest
    {
        [MessageBodyMember] public int PersonAttachmentId { get; set; }
    }

    [MessageContract]
    public class DeletePersonAttachmentResponse : AttachmentResponse
    {
    }

    [MessageContract]
    public class UpdatePersonAttachmentRequest
    {
        [MessageBodyMember] public PersonAttachment PersonAttachment { get; set; }
    }

    [MessageContract]
    public class UpdatePersonAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public PersonAttachment PersonAttachment { get; set; }
    }

    [MessageContract]
    public class UpdatePersonAttachmentDataRequest : AttachmentDataRequest
    {
        /// <summary>
        /// Header member naming the attachment whose content is replaced.
        /// </summary>
        [MessageHeader] public int PersonAttachmentId { get; set; }
    }

    [MessageContract]
    public class UpdatePersonAttachmentDataResponse : AttachmentResponse
    {
        [MessageBodyMember] public PersonAttachment PersonAttachment { get; set; }
    }

    [MessageContract]
    public class HasPersonAttachmentsRequest
    {
        [MessageBodyMember] public int PersonId { get; set; }
    }

    [MessageContract]
    public class HasPersonAttachmentsResponse : AttachmentResponse
    {
        [MessageBodyMember] public bool HasAttachments { get; set; }
    }

    [MessageContract]
    public class MergePersonAttachmentRequest
    {
        /// <summary>
        /// Two person ids for the merge; both are plain ints and default to 0.
        /// </summary>
        [MessageBodyMember] public int NotMergedPersonId { get; set; }
        [MessageBodyMember] public int PersonId { get; set; }
    }

    [MessageContract]
    public class MergePersonAttachmentResponse : AttachmentResponse
    {
    }
}
