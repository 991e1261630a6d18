/*
 * Exposes a WCF service that manages files attached to travel steps, built on the generic
 * AttachmentService base. Each service operation follows the same path: initialize
 * Jalbenov4Utilities, resolve the calling user, hand the request's ids to a base-class method, and
 * map the returned link and attachment pair into a TravelStepAttachment contract. The protected
 * overrides supply the travel-step specifics the base works with: the storage category, how a new
 * link row is built, how parents and links are loaded, and the read and write permission rules.
 * Failures reported by the base come back as a response with Success false and a message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using Common.Logging;
using Jalbeno.Core.Settings;
using Jalbeno.DataClasses;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Security;
using Jalbeno.DataClasses.Travel;
using Jalbeno.Framework;
using Jalbeno.Framework.Annotations;
using Jalbeno.Framework.Tools;
using Jalbeno.WCF.AttachmentService.Contracts.DataContracts;
using Jalbeno.WCF.AttachmentService.Contracts.MessageContracts;
using Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts;
using Jalbeno.WCF.Common;

namespace Jalbeno.WCF.AttachmentService.Implementations
{
    /// <summary>
    /// PerCall gives each request its own service instance, so nothing kept in fields is shared
    /// between calls. The host must run with ASP.NET compatibility enabled, or WCF refuses to open
    /// the service.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    [AspNetCompatibilityRequirements(RequirementsMode =
        AspNetCompatibilityRequirementsMode.Required)]
    [VerifyDatabaseIdentifier]
    public class TravelStepAttachmentService : AttachmentService<
        ts_DataTravelStep,
        ts_DataTravelStepAttachment,
        ts_DataTravelStepAttachment_C>,
        ITravelStepAttachmentService
    {
        private readonly ILog m_log;

        /// <summary>
        /// The settings service and logger come from the Unity container set up in
        /// TravelStepAttachmentServiceFactory and are forwarded to the base.
        /// </summary>
        public TravelStepAttachmentService(ISettingsService settingsService, ILog log)
            : base(settingsService, log)
        {
            m_log = log;
        }

        /// <summary>
        /// Returns metadata for one link, looked up by TravelStepAttachmentId, not the file
        /// content. The base resolves the link and its attachment for the authenticated user.
        /// </summary>
        public GetTravelStepAttachmentResponse GetTravelStepAttachment(
            GetTravelStepAttachmentRequest request)
        {
            Jalbenov4Utilities.Initialize();

            // The user is resolved before any data access. On failure the response carries a fixed
            // message rather than the lookup's own message.
            var authenticatedUser = GetAuthenticatedUser();
            if (!authenticatedUser.Success)
            {
                return new GetTravelStepAttachmentResponse { Success = false, Message = "Unknown User." };
            }

            var getResult = GetAttachmentAndAttachmentLink(
                request.TravelStepAttachmentId,
                authenticatedUser.ReturnValue,
                false);
            if (!getResult.Success)
            {
                return new GetTravelStepAttachmentResponse { Success = false, Message = getResult.Message };
            }

            // ReturnValue is a (link, attachment) tuple, which selects the tuple overload of
            // GetTravelStepAttachment below.
            var travelStepAttachment = GetTravelStepAttachment(getResult.ReturnValue);
            return new GetTravelStepAttachmentResponse { TravelStepAttachment = travelStepAttachment, Success = true };
        }

        /// <summary>
        /// Lists the links of one travel step. The request is keyed by TravelStepId rather than by
        /// an attachment id.
        /// </summary>
        public GetTravelStepAttachmentsResponse GetTravelStepAttachments(
            GetTravelStepAttachmentsRequest request)
        {
            Jalbenov4Utilities.Initialize();

            var authenticatedUser = GetAuthenticatedUser();
            if (!authenticatedUser.Success)
            {
                return new GetTravelStepAttachmentsResponse { Success = false, Message = "Unknown User." };
            }

            var getResult =
                GetParentsAttachmentsAndAttachmentLinks(request.TravelStepId, authenticatedUser.ReturnValue);
            if (!getResult.Success)
            {
                return new GetTravelStepAttachmentsResponse { Success = false, Message = getResult.Message };
            }

            // Each (link, attachment) pair is passed as a method group to the tuple overload. If
            // the base returns no pairs, the result is an empty array rather than null.
            var travelStepAttachments =
                getResult.ReturnValue.Select(GetTravelStepAttachment).ToArray();
            return new GetTravelStepAttachmentsResponse { TravelStepAttachments = travelStepAttachments, Success = true };
        }

        /// <summary>
        /// Returns the raw file content as a stream. RangeFrom and RangeTo are handed to the base
        /// unchanged, so any partial-read logic is resolved there.
        /// </summary>
        public GetTravelStepAttachmentDataResponse GetTravelStepAttachmentData(
            GetTravelStepAttachmentDataRequest request)
        {
            Jalbenov4Utilities.Initialize();

            var authenticatedUser = GetAuthenticatedUser();
            if (!authenticatedUser.Success)
            {
                // Failure responses carry an empty MemoryStream instead of null, so the stream
                // member always has a value to send.
                return new GetTravelStepAttachmentDataResponse { Success = false, Message = "Unknown User.", Stream = new MemoryStream() };
            }

            var dataResult = GetAttachmentData(
                request.TravelStepAttachmentId,
                authenticatedUser.ReturnValue,
                request.RangeFrom,
                request.RangeTo);
            if (!dataResult.Success)
            {
                return new GetTravelStepAttachmentDataResponse { Success = false, Message = dataResult.Message, Stream = new MemoryStream() };
            }

            return new GetTravelStepAttachmentDataResponse { Success = true, Stream = dataResult.ReturnValue };
        }

        /// <summary>
        /// Stores the uploaded stream under FileName and links it to the travel step. The response
        /// carries the new link's metadata, not the data.
        /// </summary>
        public AddTravelStepAttachmentResponse AddTravelStepAttachment(AddTravelStepAttachmentRequest request)
        {
            Jalbenov4Utilities.Initialize();

            var authenticatedUser = GetAuthenticatedUser();
            if (!authenticatedUser.Success)
            {
                return new AddTravelStepAttachmentResponse { Success = false, Message = "Unknown User." };
            }

            var addResult = AddAttachmentAndAttachmentLink(
                request.TravelStepId,
                authenticatedUser.ReturnValue,
                request.FileName,
                request.Stream);
            if (!addResult.Success)
            {
                // Unlike the other operations, this one replaces the base's failure message with a
                // fixed text.
                return new AddTravelStepAttachmentResponse { Success = false, Message = "AddAttachment Failed" };
            }

            return new AddTravelStepAttachmentResponse { Success = true, TravelStepAttachment = GetTravelStepAttachment(addResult.ReturnValue) };
        }

        public DeleteTravelStepAttachmentResponse DeleteTravelStepAttachment(DeleteTravelStepAttachmentRequest request)
        {
            Jalbenov4Utilities.Initialize();

            var authenticatedUser = GetAuthenticatedUser();
            if (!authenticatedUser.Success)
            {
                return new DeleteTravelStepAttachmentResponse { Success = false, Message = "Unknown User." };
            }

            var deleteResult = DeleteAttachmentAndAttachmentLink(request.TravelStepAttachmentId, authenticatedUser.ReturnValue);
            if (!deleteResult.Success)
            {
                return new DeleteTravelStepAttachmentResponse { Success = false, Message = deleteResult.Message };
            }

            return new DeleteTravelStepAttachmentResponse { Success = true };
        }

        /// <summary>
        /// Only the display name and the note are changed here. The file content is replaced
        /// through UpdateTravelStepAttachmentData.
        /// </summary>
        public UpdateTravelStepAttachmentResponse UpdateTravelStepAttachment(
            UpdateTravelStepAttachmentRequest request)
        {
            Jalbenov4Utilities.Initialize();

            var authenticatedUser = GetAuthenticatedUser();
            if (!authenticatedUser.Success)
            {
                return new UpdateTravelStepAttachmentResponse { Success = false, Message = "Unknown User." };
            }

            var updateResult = UpdateAttachmentAndAttachmentLink(
                request.TravelStepAttachment.TravelStepAttachmentId,
                authenticatedUser.ReturnValue,
                (attachment, attachmentLink) =>
                {
                    // The name is written to the attachment record, while the note is written to
                    // the travel-step link, so the two edits go to different rows.
                    attachment.AttachmentName = request.TravelStepAttachment.Name;
                    attachmentLink.Note = request.TravelStepAttachment.Note;
                });
            if (!updateResult.Success)
            {
                return new UpdateTravelStepAttachmentResponse { Success = false, Message = updateResult.Message };
            }

            return new UpdateTravelStepAttachmentResponse { Success = true, TravelStepAttachment = GetTravelStepAttachment(updateResult.ReturnValue) };
        }

        /// <summary>
        /// Replaces the stored content of an existing link, keyed by TravelStepAttachmentId, and
        /// returns the refreshed metadata, which may carry a new FileLength.
        /// </summary>
        public UpdateTravelStepAttachmentDataResponse UpdateTravelStepAttachmentData(
            UpdateTravelStepAttachmentDataRequest request)
        {
            Jalbenov4Utilities.Initialize();

            var authenticatedUser = GetAuthenticatedUser();
            if (!authenticatedUser.Success)
            {
                return new UpdateTravelStepAttachmentDataResponse { Success = false, Message = "Unknown User." };
            }

            var updateResult = UpdateAttachmentData(
                request.TravelStepAttachmentId,
                authenticatedUser.ReturnValue,
                request.FileName,
                request.Stream);
            if (!updateResult.Success)
            {
                return new UpdateTravelStepAttachmentDataResponse { Success = false, Message = updateResult.Message };
            }

            return new UpdateTravelStepAttachmentDataResponse { Success = true, TravelStepAttachment = GetTravelStepAttachment(updateResult.ReturnValue) };
        }

        public HasTravelStepAttachmentsResponse HasTravelStepAttachments(HasTravelStepAttachmentsRequest request)
        {
            Jalbenov4Utilities.Initialize();

            var authenticatedUser = GetAuthenticatedUser();
            if (!authenticatedUser.Success)
            {
                return new HasTravelStepAttachmentsResponse { Success = false, Message = "Unknown User." };
            }

            // The check receives only the TravelStepId. The authenticated user decides whether the
            // call proceeds but is not passed on.
            var hasAttachmentsResult = AttachmentParentHasAttachments(request.TravelStepId);
            if (!hasAttachmentsResult.Success)
            {
                return new HasTravelStepAttachmentsResponse { Success = false, Message = hasAttachmentsResult.Message };
            }

            return new HasTravelStepAttachmentsResponse { Success = true, HasAttachments = hasAttachmentsResult.ReturnValue };
        }

        /// <summary>
        /// The base receives this category string when storing this service's files.
        /// </summary>
        protected override string AttachmentStorageCategory => "TravelAttachments";

        /// <summary>
        /// Builds a new link row through the data cache. The row ties the stored attachment id to
        /// the parent's TravelStepId.
        /// </summary>
        protected override ts_DataTravelStepAttachment CreateNewAttachmentLink(
            ts_DataTravelStep attachmentParent,
            int attachmentId,
            int? attachmentOwnerId)
        {
            var attachmentLink = ts_evt.DataCache.GetDataNew<ts_DataTravelStepAttachment_C, ts_DataTravelStepAttachment>();
            attachmentLink.AttachmentId = attachmentId;
            // The note starts out null and is set later through UpdateTravelStepAttachment.
            attachmentLink.Note = null;
            attachmentLink.TravelStepId = attachmentParent.TravelStepId;
            return attachmentLink;
        }

        /// <summary>
        /// Read access is decided by the owning travel's OwnerGroup, not by the step itself.
        /// </summary>
        protected override OperationResult CanReadAttachmentLinks(ts_DataTravelStep attachmentParent, ts_DataUser user)
        {
            var travel = attachmentParent.Travel;
            // A step whose Travel is null is denied outright, before any group check runs.
            if (travel != null && user.CanReadTravels(travel.OwnerGroup))
            {
                return OperationResult.Succeeded();
            }

            return OperationResult.Failed("Permission denied");
        }

        /// <summary>
        /// Uses the same rule as reading but calls CanWriteTravels. A user who can read a travel's
        /// steps can therefore still be refused write access to their attachments.
        /// </summary>
        protected override OperationResult CanWriteAttachmentLinks(
            ts_DataTravelStep attachmentParent,
            ts_DataUser user,
            int? newAttachmentLinkOwnerId)
        {
            var travel = attachmentParent.Travel;
            if (travel != null && user.CanWriteTravels(travel.OwnerGroup))
            {
                return OperationResult.Succeeded();
            }

            return OperationResult.Failed("Permission denied");
        }

        protected override int GetAttachmentId(ts_DataTravelStepAttachment attachmentLink)
        {
            return attachmentLink.AttachmentId;
        }

        /// <summary>
        /// Loads the step by id. FirstOrDefault yields null when no step matches.
        /// </summary>
        protected override ts_DataTravelStep GetAttachmentParent(int attachmentParentId)
        {
            return new ts_DataTravelStep_C(ts_evt.aktConnection, attachmentParentId).FirstOrDefault();
        }

        protected override IEnumerable<ts_DataTravelStep> GetAttachmentParents(int[] attachmentParentIds)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Resolves the parent from the link's TravelStepId. It returns null when that step no
        /// longer exists, which is why the method is marked CanBeNull.
        /// </summary>
        [CanBeNull]
        protected override ts_DataTravelStep GetAttachmentParent(ts_DataTravelStepAttachment attachmentLink)
        {
            return new ts_DataTravelStep_C(ts_evt.aktConnection,
                    attachmentLink.TravelStepId)
                .FirstOrDefault();
        }

        /// <summary>
        /// Loads the links of one step through the collection constructor. Filtering is by parent
        /// only.
        /// </summary>
        protected override IEnumerable<ts_DataTravelStepAttachment> GetAttachmentLinks(
            ts_DataTravelStep attachmentParent,
            ts_DataUser user)
        {
            return new ts_DataTravelStepAttachment_C(
                ts_evt.aktConnection,
                attachmentParent);
        }

        /// <summary>
        /// Batch form that takes several steps at once, passed straight to the collection
        /// constructor.
        /// </summary>
        protected override IEnumerable<ts_DataTravelStepAttachment> GetAttachmentLinks(
            IEnumerable<ts_DataTravelStep> attachmentParents,
            ts_DataUser user)
        {
            return new ts_DataTravelStepAttachment_C(
                ts_evt.aktConnection,
                attachmentParents);
        }

        /// <summary>
        /// Adapter that lets Select pass the base's (link, attachment) tuples straight through.
        /// </summary>
        private static TravelStepAttachment GetTravelStepAttachment((
            ts_DataTravelStepAttachment tsTravelStepAttachment,
            ts_DataAttachment attachment) tuple)
        {
            return GetTravelStepAttachment(tuple.tsTravelStepAttachment, tuple.attachment);
        }

        private static TravelStepAttachment GetTravelStepAttachment(
            ts_DataTravelStepAttachment travelStepAttachment,
            ts_DataAttachment attachment)
        {
            // CreatedOn combines both records' creation stamps through ts_DateTime.Min, and
            // LastModifiedOn combines both modification stamps through ts_DateTime.Max. The
            // contract therefore reflects changes to either the file record or the link. For
            // example, with the attachment created at 10:00 and the link at 10:05, CreatedOn is
            // 10:00.
            return new TravelStepAttachment
            {
                TravelStepId = travelStepAttachment.TravelStepId,
                Name = attachment.AttachmentName,
                TravelStepAttachmentId = travelStepAttachment.TravelStepAttachmentsId,
                CreatedOn = ts_DateTime.Min(attachment.CreateAt, travelStepAttachment.CreateAt),
                LastModifiedOn = ts_DateTime.Max(attachment.LastModified, travelStepAttachment.LastModified),
                FileLength = attachment.FileLength,
                Note = travelStepAttachment.Note,
                OriginalFileName = attachment.OriginalFileName,
            };
        }

        /// <summary>
        /// WCF calls a public static Configure(ServiceConfiguration) on the service class to set up
        /// endpoints in code. This one applies the shared HTTP configuration using the common
        /// project's default settings.
        /// </summary>
        public static void Configure(ServiceConfiguration config)
        {
            Configuration.ConfigureServiceForHttp<ITravelStepAttachmentService>(
                config, Jalbeno.WCF.Common.Properties.Settings.Default);
        }
    }
}
