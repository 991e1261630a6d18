/*
 * Exposes activity attachments as a WCF service. Every operation follows the same steps: it
 * initializes the utilities, resolves the authenticated user (failing with "Unknown User." if that
 * does not work), calls an inherited generic helper, and maps the helper's OperationResult into
 * the response contract. The protected overrides further down give the generic base its
 * activity-specific parts: the storage category, how a link row is created, how parent activities
 * and their link rows are loaded, and read and write checks that always succeed. Helpers return a
 * link row paired with an attachment row, and GetActivityAttachment flattens that pair into the
 * ActivityAttachment contract. InstanceContextMode.PerCall creates a new instance for every call,
 * so no instance state is shared between requests.
 */
#nullable disable
using Common.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using Jalbeno.Core.Settings;
using Jalbeno.DataClasses.Activitys;
using Jalbeno.DataClasses.Dispo;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Security;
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
    /// Dieser Dienst verarbeitet Datenanhänge
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
    [VerifyDatabaseIdentifier]
    public class ActivityAttachmentService : AttachmentService<ts_DataActivity, ts_DataActivityAttachment, ts_DataActivityAttachment_C>, IActivityAttachmentService
    {
        /// <summary>
        /// Logger supplied by the container. The same instance is also handed to the base
        /// constructor.
        /// </summary>
        private readonly ILog m_log;

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivityAttachmentService"/> class.
        /// </summary>
        /// <param name="settingsService"></param>
        /// <param name="log"></param>
        public ActivityAttachmentService(ISettingsService settingsService, ILog log) : base(settingsService, log)
        {
            m_log = log;
        }

        #region IActivityAttachmentService Members

        /// <summary>
        /// Der Webdienst holt den Datenanhang anhand des Ablaufs eines Dossiers (DossierAblauf).
        /// </summary>
        /// <param name="request">request content</param>
        /// <returns>response content</returns>
        public GetActivityAttachmentResponse GetActivityAttachment(GetActivityAttachmentRequest request)
        {
            // Runs first in every operation, before authentication and any data access. The
            // factory also calls it while it builds the container.
            Jalbenov4Utilities.Initialize();

            // If authentication fails, the call stops here with a fixed message. The request's
            // contents are not read before this point.
            OperationResult<ts_DataUser> userResult = GetAuthenticatedUser();
            if (!userResult.Success)
            {
                return new GetActivityAttachmentResponse
                { Success = false, Message = "Unknown User." };
            }

            // The result pairs the link row, which holds activity-specific data such as note and
            // sort, with the attachment row, which holds the name, length and original file name.
            // Both rows are needed to build the contract.
            OperationResult<(ts_DataActivityAttachment attachmentLink, ts_DataAttachment attachment)> attachmentResult = GetAttachmentAndAttachmentLink(request.ActivityAttachmentId, userResult.ReturnValue);
            if (!attachmentResult.Success)
            {
                // The helper's own failure message is passed through unchanged.
                return new GetActivityAttachmentResponse
                { Success = false, Message = attachmentResult.Message };
            }
            // The contract is built only after both the user and the attachment lookups have
            // succeeded.
            return new GetActivityAttachmentResponse
            {
                ActivityAttachment = GetActivityAttachment(attachmentResult.ReturnValue),
                Success = true
            };
        }

        /// <summary>
        /// Der Webdienst holt die Datenanhänge anhand eines Dossiers (Dossier).
        /// </summary>
        /// <param name="request">request content</param>
        /// <returns>response content</returns>
        public GetActivityAttachmentsResponse GetActivityAttachments(GetActivityAttachmentsRequest request)
        {
            Jalbenov4Utilities.Initialize();

            OperationResult<ts_DataUser> userResult = GetAuthenticatedUser();
            if (!userResult.Success)
            {
                return new GetActivityAttachmentsResponse
                { Success = false, Message = "Unknown User." };
            }

            // The activity id is used as the parent id. Each returned pair is mapped through the
            // tuple overload of GetActivityAttachment as a method group, keeping the order in
            // which the helper returned the pairs.
            OperationResult<List<(ts_DataActivityAttachment attachmentLink, ts_DataAttachment attachment)>> attachmentResults = GetParentsAttachmentsAndAttachmentLinks(request.ActivityId, userResult.ReturnValue);
            if (!attachmentResults.Success)
            {
                return new GetActivityAttachmentsResponse
                { Success = false, Message = attachmentResults.Message };
            }
            return new GetActivityAttachmentsResponse
            {
                ActivityAttachments = attachmentResults.ReturnValue.Select(GetActivityAttachment).ToArray(),
                Success = true
            };
        }

        /// <summary>
        /// Der Webdienst holt die Dateidaten des Datenanhang anhad des Ablauf eines Dossiers (DossierAblauf).
        /// </summary>
        /// <param name="request">request content</param>
        /// <returns>response content</returns>
        public GetActivityAttachmentDataResponse GetActivityAttachmentData(GetActivityAttachmentDataRequest request)
        {
            Jalbenov4Utilities.Initialize();

            OperationResult<ts_DataUser> userResult = GetAuthenticatedUser();
            if (!userResult.Success)
            {
                // Every response from this operation carries a non-null stream, even on failure.
                // The caller therefore always receives an empty readable body instead of a missing
                // one.
                return new GetActivityAttachmentDataResponse
                {
                    Success = false,
                    Message = "Unknown User.",
                    Stream = new MemoryStream()
                };
            }

            // RangeFrom and RangeTo are passed to the helper unchanged, so the helper can return
            // only part of the file. On success, the helper's stream is returned as it is.
            OperationResult<Stream> attachmentDataResult = GetAttachmentData(request.ActivityAttachmentId, userResult.ReturnValue, request.RangeFrom, request.RangeTo);
            if (!attachmentDataResult.Success)
            {
                return new GetActivityAttachmentDataResponse
                {
                    Success = false,
                    Message = attachmentDataResult.Message,
                    Stream = new MemoryStream()
                };
            }
            return new GetActivityAttachmentDataResponse
            {
                Success = true,
                Stream = attachmentDataResult.ReturnValue
            };
        }

        /// <summary>
        /// Der Webdienst fügt einen Datenanhang anhand des Ablaufs eines Dossiers (DossierAblauf) hinzu.
        /// </summary>
        /// <param name="request">request content</param>
        /// <returns>response content</returns>
        public AddActivityAttachmentResponse AddActivityAttachment(AddActivityAttachmentRequest request)
        {
            Jalbenov4Utilities.Initialize();

            OperationResult<ts_DataUser> userResult = GetAuthenticatedUser();
            if (!userResult.Success)
            {
                return new AddActivityAttachmentResponse
                { Success = false, Message = "Unknown User." };
            }

            // Adds a new attachment under the activity from the uploaded file name and stream,
            // together with the link row that ties it to the activity.
            OperationResult<(ts_DataActivityAttachment attachmentLink, ts_DataAttachment attachment)> attachmentResult = AddAttachmentAndAttachmentLink(request.ActivityId, userResult.ReturnValue, request.FileName, request.Stream);
            if (!attachmentResult.Success)
            {
                // Unlike the other operations, this one replaces the helper's message with the
                // fixed text "AddAttachment Failed", so the caller never sees the underlying
                // cause.
                return new AddActivityAttachmentResponse
                { Success = false, Message = "AddAttachment Failed" };
            }
            // ActivityAttachmentId comes from the new link row. It is the id that the get, update
            // and delete operations take.
            return new AddActivityAttachmentResponse
            {
                Success = true,
                ActivityAttachment = GetActivityAttachment(attachmentResult.ReturnValue)
            };
        }

        /// <summary>
        /// Der Webdienst löscht einen Datenanhang.
        /// </summary>
        /// <param name="request">request content</param>
        /// <returns>response content</returns>
        public DeleteActivityAttachmentResponse DeleteActivityAttachment(DeleteActivityAttachmentRequest request)
        {
            Jalbenov4Utilities.Initialize();

            OperationResult<ts_DataUser> userResult = GetAuthenticatedUser();
            if (!userResult.Success)
            {
                return new DeleteActivityAttachmentResponse
                { Success = false, Message = "Unknown User." };
            }

            // Removes the single link identified by ActivityAttachmentId, along with its
            // attachment as handled by the helper.
            OperationResult deleteResult = DeleteAttachmentAndAttachmentLink(request.ActivityAttachmentId, userResult.ReturnValue);
            if (!deleteResult.Success)
            {
                return new DeleteActivityAttachmentResponse
                { Success = false, Message = deleteResult.Message };
            }
            return new DeleteActivityAttachmentResponse
            {
                Success = true
            };
        }

        /// <summary>
        /// Der Webdienst löscht alle Datenanhänge von einem Ablauf eines Dossiers (<c>DossierAblauf</c>).
        /// </summary>
        /// <param name="request">request content</param>
        /// <returns>response content</returns>
        public DeleteActivityAttachmentsResponse DeleteActivityAttachments(DeleteActivityAttachmentsRequest request)
        {
            Jalbenov4Utilities.Initialize();

            OperationResult<ts_DataUser> userResult = GetAuthenticatedUser();
            if (!userResult.Success)
            {
                return new DeleteActivityAttachmentsResponse
                { Success = false, Message = "Unknown User." };
            }
            // Removes every attachment of the activity in one call.
            OperationResult deleteResult = DeleteAllAttachments(request.ActivityId, userResult.ReturnValue);
            if (!deleteResult.Success)
            {
                return new DeleteActivityAttachmentsResponse
                { Success = false, Message = deleteResult.Message };
            }
            return new DeleteActivityAttachmentsResponse
            {
                Success = true
            };
        }

        /// <summary>
        /// Der Webdienst aktualisiert einen Datenanhang.
        /// </summary>
        /// <param name="request">request content</param>
        /// <returns>response content</returns>
        public UpdateActivityAttachmentResponse UpdateActivityAttachment(UpdateActivityAttachmentRequest request)
        {
            Jalbenov4Utilities.Initialize();

            OperationResult<ts_DataUser> userResult = GetAuthenticatedUser();
            if (!userResult.Success)
            {
                return new UpdateActivityAttachmentResponse
                { Success = false, Message = "Unknown User." };
            }

            // Only three fields can change: the name lives on the shared attachment row, while
            // note and sort live on the link row. The activity id and the file content are never
            // touched here. request.ActivityAttachment is dereferenced both for the id and inside
            // the lambda, so it must not be null.
            OperationResult<(ts_DataActivityAttachment attachmentLink, ts_DataAttachment attachment)> updateResult = UpdateAttachmentAndAttachmentLink(request.ActivityAttachment.ActivityAttachmentId, userResult.ReturnValue, (attachment, attachmentLink) =>
            {
                attachment.AttachmentName = request.ActivityAttachment.Name;
                attachmentLink.Note = request.ActivityAttachment.Note;
                attachmentLink.Sort = request.ActivityAttachment.Sort;
            });
            if (!updateResult.Success)
            {
                return new UpdateActivityAttachmentResponse
                { Success = false, Message = updateResult.Message };
            }
            return new UpdateActivityAttachmentResponse
            {
                Success = true,
                ActivityAttachment = GetActivityAttachment(updateResult.ReturnValue)
            };
        }

        /// <summary>
        /// Der Webdienst aktualisiert die Daten des Datenanhangs (<c>DossierAblaufAnhang</c>).
        /// </summary>
        /// <param name="request">request content</param>
        /// <returns>response content</returns>
        public UpdateActivityAttachmentDataResponse UpdateActivityAttachmentData(UpdateActivityAttachmentDataRequest request)
        {
            Jalbenov4Utilities.Initialize();

            OperationResult<ts_DataUser> userResult = GetAuthenticatedUser();
            if (!userResult.Success)
            {
                return new UpdateActivityAttachmentDataResponse
                { Success = false, Message = "Unknown User." };
            }

            // Replaces the file name and content of an existing attachment. The response is built
            // from the pair the helper returns after the change.
            OperationResult<(ts_DataActivityAttachment attachmentLink, ts_DataAttachment attachment)> updateResult = UpdateAttachmentData(request.ActivityAttachmentId, userResult.ReturnValue, request.FileName, request.Stream);
            if (!updateResult.Success)
            {
                return new UpdateActivityAttachmentDataResponse
                { Success = false, Message = updateResult.Message };
            }

            return new UpdateActivityAttachmentDataResponse
            {
                Success = true,
                ActivityAttachment = GetActivityAttachment(updateResult.ReturnValue)
            };
        }

        /// <summary>
        /// Der Webdienst prüft einen Ablauf eines Dossiers (DossierAblauf) auf vorhandensein von Datenanhängen
        /// </summary>
        /// <param name="request">request content</param>
        /// <returns>response content</returns>
        public HasActivityAttachmentsResponse HasActivityAttachments(HasActivityAttachmentsRequest request)
        {
            Jalbenov4Utilities.Initialize();

            OperationResult<ts_DataUser> userResult = GetAuthenticatedUser();
            if (!userResult.Success)
            {
                return new HasActivityAttachmentsResponse
                { Success = false, Message = "Unknown User." };
            }

            // Only the activity id is passed, not the user, so the answer is the same for every
            // authenticated caller.
            OperationResult<bool> hasAttachmentsResult = AttachmentParentHasAttachments(request.ActivityId);
            if (!hasAttachmentsResult.Success)
            {
                return new HasActivityAttachmentsResponse
                { Success = false, Message = hasAttachmentsResult.Message };
            }
            return new HasActivityAttachmentsResponse
            {
                Success = true,
                HasAttachments = hasAttachmentsResult.ReturnValue
            };
        }

        #endregion IActivityAttachmentService Members

        /// <summary>
        /// Category name handed to the base to identify where activity attachments are stored.
        /// </summary>
        protected override string AttachmentStorageCategory => "ActivityAttachments";

        /// <summary>
        /// Creates a new link row through the data cache and ties the given attachment id to the
        /// parent activity. Note starts out as null and Sort is left as created. attachmentOwnerId
        /// is not used, so activity links carry no owner.
        /// </summary>
        protected override ts_DataActivityAttachment CreateNewAttachmentLink([NotNull]ts_DataActivity attachmentParent, int attachmentId, int? attachmentOwnerId)
        {
            ts_DataActivityAttachment attachmentLink = ts_evt.DataCache.GetDataNew<ts_DataActivityAttachment_C, ts_DataActivityAttachment>();
            attachmentLink.AttachmentId = attachmentId;
            attachmentLink.Note = null;
            attachmentLink.ActivityId = attachmentParent.ActivityId;
            return attachmentLink;
        }

        /// <summary>
        /// Always returns success, so reading links depends only on the user being authenticated,
        /// for any user and any activity.
        /// </summary>
        protected override OperationResult CanReadAttachmentLinks(ts_DataActivity attachmentParent, ts_DataUser user)
        {
            return OperationResult.Succeeded();
        }

        /// <summary>
        /// Runs a query for the link's ActivityId over the current connection. It returns null when
        /// no such activity exists.
        /// </summary>
        [CanBeNull]
        protected override ts_DataActivity GetAttachmentParent(ts_DataActivityAttachment attachmentLink)
        {
            return new ts_DataActivity_C(ts_evt.aktConnection, attachmentLink.ActivityId).FirstOrDefault();
        }

        /// <summary>
        /// Always returns success, so every authenticated user may add, change or delete links.
        /// newAttachmentLinkOwnerId is ignored.
        /// </summary>
        protected override OperationResult CanWriteAttachmentLinks(ts_DataActivity attachmentParent, ts_DataUser user, int? newAttachmentLinkOwnerId)
        {
            return OperationResult.Succeeded();
        }

        /// <summary>
        /// The link row carries the id of the shared attachment row it points to.
        /// </summary>
        protected override int GetAttachmentId(ts_DataActivityAttachment attachmentLink)
        {
            return attachmentLink.AttachmentId;
        }

        /// <summary>
        /// Looks the activity up by primary key through the data cache. The link-based overload
        /// above, by contrast, queries the connection directly.
        /// </summary>
        protected override ts_DataActivity GetAttachmentParent(int attachmentParentId)
        {
            return ts_evt.DataCache.GetDataByPrimaryKey<ts_DataActivity_C, ts_DataActivity>(attachmentParentId);
        }

        /// <summary>
        /// Evaluated lazily: each id is looked up in the cache only when the sequence is
        /// enumerated, one lookup per id and in input order. A duplicate id yields its activity
        /// twice.
        /// </summary>
        protected override IEnumerable<ts_DataActivity> GetAttachmentParents(int[] attachmentParentIds)
        {
            foreach (int id in attachmentParentIds)
            {
                yield return ts_evt.DataCache.GetDataByPrimaryKey<ts_DataActivity_C, ts_DataActivity>(id);
            }
        }

        /// <summary>
        /// Builds the collection of all link rows of the activity over the current connection. The
        /// user is not used, so every caller sees every link.
        /// </summary>
        protected override IEnumerable<ts_DataActivityAttachment> GetAttachmentLinks(ts_DataActivity attachmentParent, ts_DataUser user)
        {
            return new ts_DataActivityAttachment_C(ts_evt.aktConnection, attachmentParent);
        }

        /// <summary>
        /// Concatenates the links of all parents, building one collection per parent. Like the
        /// parent lookup, this runs lazily when enumerated.
        /// </summary>
        protected override IEnumerable<ts_DataActivityAttachment> GetAttachmentLinks(IEnumerable<ts_DataActivity> attachmentParents, ts_DataUser user)
        {
            return attachmentParents.SelectMany(attachmentParent => GetAttachmentLinks(attachmentParent, user));
        }

        /// <summary>
        /// Matches the tuple shape of the helper results, so it can be passed directly to Select as
        /// a method group.
        /// </summary>
        private static ActivityAttachment GetActivityAttachment((ts_DataActivityAttachment attachmentLink, ts_DataAttachment attachment) tuple)
        {
            return GetActivityAttachment(tuple.attachmentLink, tuple.attachment);
        }

        private static ActivityAttachment GetActivityAttachment(ts_DataActivityAttachment activityAttachment, ts_DataAttachment attachment)
        {
            // Merges the two rows into one contract. CreatedOn takes the earlier and
            // LastModifiedOn the later of the two rows' timestamps, so a change to only the note
            // or sort on the link row still counts as a modification. Example: attachment created
            // 10:00 and link created 10:05 give CreatedOn 10:00; attachment modified 11:00 and
            // link modified 12:00 give LastModifiedOn 12:00.
            return new ActivityAttachment()
            {
                ActivityId = activityAttachment.ActivityId,
                Name = attachment.AttachmentName,
                ActivityAttachmentId = activityAttachment.ActivityAttachmentId,
                CreatedOn = ts_DateTime.Min(attachment.CreateAt, activityAttachment.CreateAt),
                LastModifiedOn = ts_DateTime.Max(attachment.LastModified, activityAttachment.LastModified),
                FileLength = attachment.FileLength,
                Note = activityAttachment.Note,
                Sort = activityAttachment.Sort,
                OriginalFileName = attachment.OriginalFileName
            };
        }

        /// <summary>
        /// WCF calls a public static Configure(ServiceConfiguration) method on the service class to
        /// set up endpoints in code. This one applies the shared HTTP configuration for
        /// IActivityAttachmentService using the common default settings.
        /// </summary>
        public static void Configure(ServiceConfiguration config)
        {
            Configuration.ConfigureServiceForHttp<IActivityAttachmentService>(config, WCF.Common.Properties.Settings.Default);
        }
    }
}
