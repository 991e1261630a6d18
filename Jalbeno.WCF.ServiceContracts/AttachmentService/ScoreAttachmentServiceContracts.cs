/*
 * Declares the score attachment service: its WCF operations, the ScoreAttachment record they
 * exchange, and one request and one response message per operation. A request names its target in
 * one of two ways: by ScoreId, for all attachments of one score, or by ScoreAttachmentId, for a
 * single attachment. Every response derives from AttachmentResponse, and the content response
 * derives from AttachmentDataResponse, so shared result fields come from those bases. Add and
 * content-update requests derive from AttachmentDataRequest and carry their id as a message header
 * instead of a body member.
 */
using System.Runtime.Serialization;
using System.ServiceModel;
using Jalbeno.WCF.AttachmentService.Contracts.DataContracts;
using Jalbeno.WCF.AttachmentService.Contracts.MessageContracts;

namespace Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts
{
    /// <summary>
    /// The attachments of scores.
    /// </summary>
    [ServiceContract]
    public interface IScoreAttachmentService
    {
        /// <summary>
        /// Returns the attachment's record only; its content is read through
        /// GetScoreAttachmentData.
        /// </summary>
        [OperationContract]
        GetScoreAttachmentResponse GetScoreAttachment(GetScoreAttachmentRequest request);

        /// <summary>
        /// Returns all attachments of the score named by ScoreId as one array.
        /// </summary>
        [OperationContract]
        GetScoreAttachmentsResponse GetScoreAttachments(GetScoreAttachmentsRequest request);

        [OperationContract]
        GetScoresAttachmentsResponse GetScoresAttachments(GetScoresAttachmentsRequest request);

        /// <summary>
        /// Its request holds only ScoreAttachmentId. Unlike the stage, tour, template and travel
        /// step content requests, it does not derive from AttachmentRangeRequest.
        /// </summary>
        [OperationContract]
        GetScoreAttachmentDataResponse GetScoreAttachmentData(GetScoreAttachmentDataRequest request);

        /// <summary>
        /// The response holds the added record, whose ScoreAttachmentId is the key that the get,
        /// update and delete calls take.
        /// </summary>
        [OperationContract]
        AddScoreAttachmentResponse AddScoreAttachment(AddScoreAttachmentRequest request);

        [OperationContract]
        DeleteScoreAttachmentResponse DeleteScoreAttachment(DeleteScoreAttachmentRequest request);

        /// <summary>
        /// Works on a whole score by ScoreId, while DeleteScoreAttachment removes a single
        /// attachment by ScoreAttachmentId.
        /// </summary>
        [OperationContract]
        DeleteScoreAttachmentsResponse DeleteScoreAttachments(DeleteScoreAttachmentsRequest request);

        /// <summary>
        /// Sends the full record in the body and returns the stored one; the content itself changes
        /// only through UpdateScoreAttachmentData.
        /// </summary>
        [OperationContract]
        UpdateScoreAttachmentResponse UpdateScoreAttachment(UpdateScoreAttachmentRequest request);

        [OperationContract]
        UpdateScoreAttachmentDataResponse UpdateScoreAttachmentData(UpdateScoreAttachmentDataRequest request);

        /// <summary>
        /// Answers with a bool alone, which spares fetching the array from GetScoreAttachments just
        /// to test whether any exist.
        /// </summary>
        [OperationContract]
        HasScoreAttachmentsResponse HasScoreAttachments(HasScoreAttachmentsRequest request);
    }
}

namespace Jalbeno.WCF.AttachmentService.Contracts.DataContracts
{
    [DataContract]
    public class ScoreAttachment : AttachmentBase
    {
        [DataMember] public int ScoreId { get; set; }
        [DataMember] public int ScoreAttachmentId { get; set; }
        /// <summary>
        /// Of the attachment records in these contracts, only score attachments carry a FileType.
        /// </summary>
        [DataMember] public AttachmentFileType FileType { get; set; }
        [DataMember] public string Note { get; set; }
    }
}

namespace Jalbeno.WCF.AttachmentService.Contracts.MessageContracts
{
    [MessageContract]
    public class GetScoreAttachmentRequest
    {
        [MessageBodyMember] public int ScoreAttachmentId { get; set; }
    }

    [MessageContract]
    public class GetScoreAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public ScoreAttachment ScoreAttachment { get; set; }
    }

    [MessageContract]
    public class GetScoreAttachmentsRequest
    {
        [MessageBodyMember] public int ScoreId { get; set; }
    }

    [MessageContract]
    public class GetScoreAttachmentsResponse : AttachmentResponse
    {
        [MessageBodyMember] public ScoreAttachment[] ScoreAttachments { get; set; }
    }

    [MessageContract]
    public class GetScoresAttachmentsRequest
    {
    }

    [MessageContract]
    public class GetScoresAttachmentsResponse : AttachmentResponse
    {
    }

    [MessageContract]
    public class GetScoreAttachmentDataRequest
    {
        [MessageBodyMember] public int ScoreAttachmentId { get; set; }
    }

    [MessageContract]
    public class GetScoreAttachmentDataResponse : AttachmentDataResponse
    {
    }

    [MessageContract]
    public class AddScoreAttachmentRequest : AttachmentDataRequest
    {
        /// <summary>
        /// A message header rather than a body member, as are the ids of all requests here that
        /// derive from AttachmentDataRequest.
        /// </summary>
        [MessageHeader] public int ScoreId { get; set; }
    }

    [MessageContract]
    public class AddScoreAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public ScoreAttachment ScoreAttachment { get; set; }
    }

    [MessageContract]
    public class DeleteScoreAttachmentRequest
    {
        [MessageBodyMember] public int ScoreAttachmentId { get; set; }
    }

    [MessageContract]
    public class DeleteScoreAttachmentResponse : AttachmentResponse
    {
    }

    [MessageContract]
    public class DeleteScoreAttachmentsRequest
    {
        [MessageBodyMember] public int ScoreId { get; set; }
    }

    [MessageContract]
    public class DeleteScoreAttachmentsResponse : AttachmentResponse
    {
    }

    [MessageContract]
    public class UpdateScoreAttachmentRequest
    {
        [MessageBodyMember] public ScoreAttachment ScoreAttachment { get; set; }
    }

    [MessageContract]
    public class UpdateScoreAttachmentResponse : AttachmentResponse
    {
        [MessageBodyMember] public ScoreAttachment ScoreAttachment { get; set; }
    }

    [MessageContract]
    public class UpdateScoreAttachmentDataRequest : AttachmentDataRequest
    {
        [MessageHeader] public int ScoreAttachmentId { get; set; }
    }

    [MessageContract]
    public class UpdateScoreAttachmentDataResponse : AttachmentResponse
    {
        [MessageBodyMember] public ScoreAttachment ScoreAttachment { get; set; }
    }

    [MessageContract]
    public class HasScoreAttachmentsRequest
    {
        [MessageBodyMember] public int ScoreId { get; set; }
    }

    [MessageContract]
    public class HasScoreAttachmentsResponse : AttachmentResponse
    {
        [MessageBodyMember] public bool HasAttachments { get; set; }
    }
}
