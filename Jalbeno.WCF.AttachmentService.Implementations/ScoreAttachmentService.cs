/*
 * Exposes score attachments over a WCF HTTP endpoint by turning each score-specific request into a
 * generic attachment operation of ResourceObjectAttachmentService, with the score id passed as the
 * resource object id. Nearly every operation runs the same steps in order: initialise the shared
 * utilities, resolve the signed-in user, call one base operation, then map its result. A failure
 * in either of the last two steps is returned as a response with Success false and a message, not
 * raised from here. Successful results pair a resource-object link with its stored attachment, and
 * the private GetScoreAttachment overloads flatten that pair into the ScoreAttachment data
 * contract.
 */
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using Common.Logging;
using JetBrains.Annotations;
using Jalbeno.DataClasses.Dispo;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Security;
using Jalbeno.Framework;
using Jalbeno.WCF.AttachmentService.Contracts.DataContracts;
using Jalbeno.WCF.AttachmentService.Contracts.MessageContracts;
using Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts;
using Jalbeno.WCF.Common;

namespace Jalbeno.WCF.AttachmentService.Implementations
{
    /// <summary>
    /// A new instance is built for every call, so fields hold no state between requests; the base
    /// class and settings are resolved from the container on each call.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
    [VerifyDatabaseIdentifier]
    public class ScoreAttachmentService : ResourceObjectAttachmentService, IScoreAttachmentService
    {

        [NotNull]
        private readonly ILog m_log;


        /// <summary>
        /// Both dependencies are forwarded to the base constructor, and the logger is also kept in
        /// m_log.
        /// </summary>
        public ScoreAttachmentService([NotNull] Core.Settings.ISettingsService settingsService, [NotNull] ILog log)
            : base(settingsService, log)
        {
            m_log = log;
        }

        public GetScoreAttachmentResponse GetScoreAttachment(GetScoreAttachmentRequest request)
        {
            // Utilities are initialised on every call before anything else, since each instance is
            // created per call and may run before the host factory has done so.
            Jalbenov4Utilities.Initialize();
            // GetAuthenticatedUser returns a result wrapper. If it fails, the wrapper's own
            // message is replaced by the fixed text "Unknown User.", and ReturnValue is read only
            // after Success has been checked.
            var user = GetAuthenticatedUser();
            if (!user.Success)
                return new GetScoreAttachmentResponse { Success = false, Message = "Unknown User." };
            // The attachment is looked up by link id for this user. A failure message from the
            // base call is passed through unchanged, so the caller sees why the lookup failed.
            var getAttachmentResult = GetAttachmentAndAttachmentLink(request.ScoreAttachmentId, user.ReturnValue);
            if (!getAttachmentResult.Success)
                return new GetScoreAttachmentResponse { Success = false, Message = getAttachmentResult.Message };
            return new GetScoreAttachmentResponse { ScoreAttachment = GetScoreAttachment(getAttachmentResult.ReturnValue), Success = true };

        }



        public GetScoreAttachmentsResponse GetScoreAttachments(GetScoreAttachmentsRequest request)
        {
            Jalbenov4Utilities.Initialize();
            var user = GetAuthenticatedUser();
            if (!user.Success)
                return new GetScoreAttachmentsResponse { Success = false, Message = "Unknown User." };
            // Each (link, attachment) pair is mapped through the tuple overload of
            // GetScoreAttachment. A score with no attachments therefore yields Success true and an
            // empty array, not a failure.
            var getAttachmentsResult = GetParentsAttachmentsAndAttachmentLinks(request.ScoreId, user.ReturnValue);
            if (!getAttachmentsResult.Success)
                return new GetScoreAttachmentsResponse { Success = false, Message = getAttachmentsResult.Message };
            return new GetScoreAttachmentsResponse { ScoreAttachments = getAttachmentsResult.ReturnValue.Select(GetScoreAttachment).ToArray(), Success = true };
        }



        public GetScoresAttachmentsResponse GetScoresAttachments(GetScoresAttachmentsRequest request)
        {
            // Listing attachments for several scores at once always fails with a fixed message.
            return new GetScoresAttachmentsResponse { Success = false, Message = "Not supported." };
        }

        public GetScoreAttachmentDataResponse GetScoreAttachmentData(GetScoreAttachmentDataRequest request)
        {
            Jalbenov4Utilities.Initialize();
            var user = GetAuthenticatedUser();
            if (!user.Success)
                return new GetScoreAttachmentDataResponse { Success = false, Message = "Unknown User.", Stream = new MemoryStream() };
            var getAttachmentDataResult = GetAttachmentData(request.ScoreAttachmentId, user.ReturnValue);
            if (!getAttachmentDataResult.Success)
                return new GetScoreAttachmentDataResponse { Success = false, Message = getAttachmentDataResult.Message, Stream = new MemoryStream() };
            // The stream returned by the base operation is handed on as it is; it is neither read
            // nor copied here.
            return new GetScoreAttachmentDataResponse { Success = true, Stream = getAttachmentDataResult.ReturnValue };
        }


        public AddScoreAttachmentResponse AddScoreAttachment(AddScoreAttachmentRequest request)
        {
            Jalbenov4Utilities.Initialize();
            var user = GetAuthenticatedUser();
            if (!user.Success)
                return new AddScoreAttachmentResponse { Success = false, Message = "Unknown User." };
            // The score id names the parent of the new link, and the file content comes from
            // request.Stream under request.FileName.
            var addAttachmentResult = AddAttachmentAndAttachmentLink(request.ScoreId, user.ReturnValue, request.FileName, request.Stream);
            // Unlike the other operations, this one drops the base result's message and returns a
            // fixed text, so the caller cannot see why an add failed.
            if (!addAttachmentResult.Success)
                return new AddScoreAttachmentResponse { Success = false, Message = "AddAttachment Failed" };
            return new AddScoreAttachmentResponse { Success = true, ScoreAttachment = GetScoreAttachment(addAttachmentResult.ReturnValue) };

        }


        public DeleteScoreAttachmentResponse DeleteScoreAttachment(DeleteScoreAttachmentRequest request)
        {
            Jalbenov4Utilities.Initialize();
            var user = GetAuthenticatedUser();
            if (!user.Success)
                return new DeleteScoreAttachmentResponse { Success = false, Message = "Unknown User." };
            // Removes the single link named by ScoreAttachmentId, whereas DeleteScoreAttachments
            // below works on every attachment of a score.
            var deleteAttachmentResult = DeleteAttachmentAndAttachmentLink(request.ScoreAttachmentId, user.ReturnValue);
            if (!deleteAttachmentResult.Success)
                return new DeleteScoreAttachmentResponse { Success = false, Message = deleteAttachmentResult.Message };
            return new DeleteScoreAttachmentResponse { Success = true };

        }

        public DeleteScoreAttachmentsResponse DeleteScoreAttachments(DeleteScoreAttachmentsRequest request)
        {
            Jalbenov4Utilities.Initialize();
            var user = GetAuthenticatedUser();
            if (!user.Success)
                return new DeleteScoreAttachmentsResponse { Success = false, Message = "Unknown User." };
            // Scoped by ScoreId, so all of that score's attachments go in one call; a failure
            // returns the base message unchanged.
            var deleteAttachmentsResult = DeleteAllAttachments(request.ScoreId, user.ReturnValue);
            if (!deleteAttachmentsResult.Success)
                return new DeleteScoreAttachmentsResponse { Success = false, Message = deleteAttachmentsResult.Message };
            return new DeleteScoreAttachmentsResponse { Success = true };
        }



        public UpdateScoreAttachmentResponse UpdateScoreAttachment(UpdateScoreAttachmentRequest request)
        {
            Jalbenov4Utilities.Initialize();
            var user = GetAuthenticatedUser();
            if (!user.Success)
                return new UpdateScoreAttachmentResponse { Success = false, Message = "Unknown User." };
            // The callback receives the attachment first and the link second: the name lives on
            // the attachment, the note on the link, so swapping them would write to the wrong
            // record.
            var updateAttachmentResult = UpdateAttachmentAndAttachmentLink(request.ScoreAttachment.ScoreAttachmentId, user.ReturnValue, (attachment, attachmentLink) =>
            {
                // Only the name and the note are taken from the incoming ScoreAttachment. Its
                // ScoreId, timestamps, file length and type are ignored.
                attachment.AttachmentName = request.ScoreAttachment.Name;
                attachmentLink.Note = request.ScoreAttachment.Note;
            });
            if (!updateAttachmentResult.Success)
                return new UpdateScoreAttachmentResponse { Success = false, Message = updateAttachmentResult.Message };
            // The response is built from the records the base call returns, so the caller sees the
            // stored values and not an echo of the request.
            return new UpdateScoreAttachmentResponse { Success = true, ScoreAttachment = GetScoreAttachment(updateAttachmentResult.ReturnValue), };

        }


        public UpdateScoreAttachmentDataResponse UpdateScoreAttachmentData(UpdateScoreAttachmentDataRequest request)
        {
            Jalbenov4Utilities.Initialize();
            var user = GetAuthenticatedUser();
            if (!user.Success)
                return new UpdateScoreAttachmentDataResponse { Success = false, Message = "Unknown User." };
            // Replaces the stored file content of an existing attachment with request.Stream and
            // records the given file name. The metadata is then remapped, so FileLength in the
            // response reflects the new data.
            var updateAttachmentDataResult = UpdateAttachmentData(request.ScoreAttachmentId, user.ReturnValue, request.FileName, request.Stream);
            if (!updateAttachmentDataResult.Success)
                return new UpdateScoreAttachmentDataResponse { Success = false, Message = updateAttachmentDataResult.Message };
            return new UpdateScoreAttachmentDataResponse { Success = true, ScoreAttachment = GetScoreAttachment(updateAttachmentDataResult.ReturnValue), };

        }



        public HasScoreAttachmentsResponse HasScoreAttachments(HasScoreAttachmentsRequest request)
        {
            Jalbenov4Utilities.Initialize();
            var user = GetAuthenticatedUser();
            if (!user.Success)
                return new HasScoreAttachmentsResponse { Success = false, Message = "Unknown User." };
            // Unlike the other operations, the user is not passed on here; it is only checked for
            // sign-in, so any signed-in user can ask whether a score has attachments.
            var hasAttachmentsResult = AttachmentParentHasAttachments(request.ScoreId);
            if (!hasAttachmentsResult.Success)
                return new HasScoreAttachmentsResponse { Success = false, Message = hasAttachmentsResult.Message };
            return new HasScoreAttachmentsResponse { Success = true, HasAttachments = hasAttachmentsResult.ReturnValue };

        }



        /// <summary>
        /// Fixed storage category for every file this service stores; changing it moves new files
        /// away from existing ones, which would no longer be found under the new category.
        /// </summary>
        protected override string AttachmentStorageCategory => "ScoreAttachments";


        /// <summary>
        /// This overload lets a (link, attachment) pair be used as a method group in Select. Item1
        /// must be the link and Item2 the attachment, in that order.
        /// </summary>
        private static ScoreAttachment GetScoreAttachment((ts_DataResourceObjectAttachment, ts_DataAttachment) tuple)
        {
            return GetScoreAttachment(tuple.Item1, tuple.Item2);

        }


        /// <summary>
        /// Builds the data contract from two records: identity and note come from the link, while
        /// file facts and name come from the stored attachment.
        /// </summary>
        private static ScoreAttachment GetScoreAttachment(ts_DataResourceObjectAttachment resourceObjectAttachment, ts_DataAttachment attachment)
        {
            // ScoreAttachmentId is the link record's id, not the attachment's. It is the value
            // clients send back to fetch, update or delete. CreatedOn and LastModifiedOn merge
            // both records' timestamps through ts_DateTime.Min and Max. The FileType cast does not
            // validate its input, so a type value that has no name in AttachmentFileType still
            // passes through.
            return new ScoreAttachment()
            {
                ScoreId = resourceObjectAttachment.ResourceObjectId,
                Name = attachment.AttachmentName, 
                ScoreAttachmentId = resourceObjectAttachment.ResourceObjectAttachmentId,
                CreatedOn = Framework.Tools.ts_DateTime.Min(attachment.CreateAt, resourceObjectAttachment.CreateAt),
                LastModifiedOn = Framework.Tools.ts_DateTime.Max(attachment.LastModified, resourceObjectAttachment.LastModified),
                FileLength = attachment.FileLength,
                FileType = (AttachmentFileType)attachment.AttachmentType, 
                Note = resourceObjectAttachment.Note,
                OriginalFileName = attachment.OriginalFileName,
            };
        }


        /// <summary>
        /// Called by WCF to set up bindings and behaviours for HTTP using the shared default
        /// settings.
        /// </summary>
        public static void Configure(System.ServiceModel.ServiceConfiguration config)
        {
            // Applies the shared HTTP setup keyed on the IScoreAttachmentService contract, using
            // the default settings from Jalbeno.WCF.Common.
            Configuration.ConfigureServiceForHttp<IScoreAttachmentService>(config, Common.Properties.Settings.Default);
        }
    }
}
