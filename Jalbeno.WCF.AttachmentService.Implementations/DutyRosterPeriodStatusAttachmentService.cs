/*
 * Exposes WCF operations to read, download, add, rename, replace, delete and check the single
 * attachment kept on a duty roster period, by plugging period rows into the generic
 * AttachmentService base. Every public operation runs in the same order: initialize
 * Jalbenov4Utilities, resolve the authenticated user, stop with "Unknown User." if that fails,
 * then call a base method and wrap its OperationResult in a response. The overrides below serve
 * the base: they find parents, read and write the period's AttachmentId column, and check
 * department permissions. A period row is its own attachment link, so the period id also serves as
 * the attachment id in requests and responses.
 */
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Activation;
using Common.Logging;
using Jalbeno.Core.Settings;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Perso.DutyRosterRelease;
using Jalbeno.DataClasses.Security;
using Jalbeno.Framework;
using Jalbeno.Framework.Annotations;
using Jalbeno.Framework.Logging.Core;
using Jalbeno.Framework.Logging.Unity;
using Unity;
using Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts;
using Jalbeno.WCF.Common;
using Jalbeno.WCF.Common.Properties;

namespace Jalbeno.WCF.AttachmentService.Implementations
{
    /// <summary>
    /// PerCall gives each request a fresh instance, so no field value carries over between calls;
    /// ASP.NET compatibility is required by the host.
    /// </summary>
    [VerifyDatabaseIdentifierAttribute]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
    public class DutyRosterPeriodStatusAttachmentService : AttachmentService<ts_DataDutyRosterPeriod, ts_DataDutyRosterPeriod, ts_DataDutyRosterPeriod_C>, IDutyRosterPeriodStatusAttachmentService
    {
        private readonly ILog m_log;

        public DutyRosterPeriodStatusAttachmentService(ISettingsService settingsService, ILog log)
            : base(settingsService, log)
        {
            m_log = log;
        }

        /// <summary>
        /// True because the period row is both parent and link: CreateNewAttachmentLink,
        /// GetAttachmentParent(link) and GetAttachmentLinks all return that same object, so each
        /// period holds at most one attachment, in its AttachmentId column.
        /// </summary>
        protected override bool AttachmentLinkIsAttachmentParent => true;

        /// <summary>
        /// Detaching only clears the period's AttachmentId; the period row stays, because it is
        /// also the parent.
        /// </summary>
        protected override void RemoveAttachmentFromParent(ts_DataDutyRosterPeriod dutyRosterPeriodStatus, ts_DataAttachment attachment)
        {
            dutyRosterPeriodStatus.AttachmentId = null;
        }

        public GetDutyRosterPeriodStatusAttachmentResponse GetDutyRosterPeriodStatusAttachment(GetDutyRosterPeriodStatusAttachmentRequest request)
        {
            // Called first in every public operation, before the user lookup and any base call.
            Jalbenov4Utilities.Initialize();

            // If this fails, the call ends with the fixed message "Unknown User." and the result's
            // own message is not passed on.
            OperationResult<ts_DataUser> userResult = GetAuthenticatedUser();

            if (!userResult.Success)
                return new GetDutyRosterPeriodStatusAttachmentResponse
                {
                    Success = false,
                    Message = "Unknown User."
                };

            // The requested attachment id goes straight to the base as a link key; because links
            // are period rows, this is a period id, just as the mapping below fills both ids from
            // DutyRosterPeriodId.
            OperationResult<(ts_DataDutyRosterPeriod DutyRosterPeriodStatus, ts_DataAttachment Attachment)> result =
                GetAttachmentAndAttachmentLink(request.DutyRosterPeriodStatusAttachmentId, userResult.ReturnValue, false, null);

            if (!result.Success)
                return new GetDutyRosterPeriodStatusAttachmentResponse
                {
                    Success = false,
                    Message = result.Message
                };

            return new GetDutyRosterPeriodStatusAttachmentResponse
            {
                DutyRosterPeriodStatusAttachment = GetDutyRosterPeriodStatusAttachment(result.ReturnValue),
                Success = true
            };
        }

        public GetDutyRosterPeriodStatusAttachmentDataResponse GetDutyRosterPeriodStatusAttachmentData(GetDutyRosterPeriodStatusAttachmentDataRequest request)
        {
            Jalbenov4Utilities.Initialize();

            OperationResult<ts_DataUser> userResult = GetAuthenticatedUser();

            // Failure responses still set an empty MemoryStream, so the response never carries a
            // null Stream.
            if (!userResult.Success)
                return new GetDutyRosterPeriodStatusAttachmentDataResponse
                {
                    Success = false,
                    Message = "Unknown User.",
                    Stream = new MemoryStream()
                };

            // The range bounds from the request pass through unchanged; on success the base's
            // stream is returned as the response body as is.
            OperationResult<Stream> attachmentDataResult = GetAttachmentData(request.DutyRosterPeriodStatusAttachmentId, userResult.ReturnValue, request.RangeFrom, request.RangeTo);

            if (!attachmentDataResult.Success)
                return new GetDutyRosterPeriodStatusAttachmentDataResponse
                {
                    Success = false,
                    Message = attachmentDataResult.Message,
                    Stream = new MemoryStream()
                };

            return new GetDutyRosterPeriodStatusAttachmentDataResponse
            {
                Success = true,
                Stream = attachmentDataResult.ReturnValue
            };
        }

        public AddDutyRosterPeriodStatusAttachmentResponse AddDutyRosterPeriodStatusAttachment(AddDutyRosterPeriodStatusAttachmentRequest request)
        {
            Jalbenov4Utilities.Initialize();

            OperationResult<ts_DataUser> userResult = GetAuthenticatedUser();

            if (!userResult.Success)
                return new AddDutyRosterPeriodStatusAttachmentResponse
                {
                    Success = false,
                    Message = "Unknown User."
                };

            // Keyed by the parent period id, not an attachment id; the link here is the period row
            // itself, whose AttachmentId is set by CreateNewAttachmentLink.
            OperationResult<(ts_DataDutyRosterPeriod, ts_DataAttachment)> result =
                AddAttachmentAndAttachmentLink(request.DutyRosterPeriodStatusId, userResult.ReturnValue, request.FileName, request.Stream);
            // On failure the base's message is replaced by the fixed text "AddAttachment Failed".
            if (!result.Success)
                return new AddDutyRosterPeriodStatusAttachmentResponse
                {
                    Success = false,
                    Message = "AddAttachment Failed"
                };

            return new AddDutyRosterPeriodStatusAttachmentResponse
            {
                Success = true,
                DutyRosterPeriodStatusAttachment = GetDutyRosterPeriodStatusAttachment(result.ReturnValue)
            };
        }

        public DeleteDutyRosterPeriodStatusAttachmentResponse DeleteDutyRosterPeriodStatusAttachment(DeleteDutyRosterPeriodStatusAttachmentRequest request)
        {
            Jalbenov4Utilities.Initialize();

            OperationResult<ts_DataUser> userResult = GetAuthenticatedUser();

            if (!userResult.Success)
                return new DeleteDutyRosterPeriodStatusAttachmentResponse
                {
                    Success = false,
                    Message = "Unknown User."
                };


            OperationResult result = DeleteAttachmentAndAttachmentLink(request.DutyRosterPeriodStatusAttachmentId, userResult.ReturnValue);

            if (!result.Success)
                return new DeleteDutyRosterPeriodStatusAttachmentResponse
                {
                    Success = false,
                    Message = result.Message
                };

            return new DeleteDutyRosterPeriodStatusAttachmentResponse
            {
                Success = true
            };
        }

        public UpdateDutyRosterPeriodStatusAttachmentResponse UpdateDutyRosterPeriodStatusAttachment(UpdateDutyRosterPeriodStatusAttachmentRequest request)
        {
            Jalbenov4Utilities.Initialize();

            OperationResult<ts_DataUser> userResult = GetAuthenticatedUser();

            if (!userResult.Success)
                return new UpdateDutyRosterPeriodStatusAttachmentResponse
                {
                    Success = false,
                    Message = "Unknown User."
                };

            // The callback changes only the attachment's display name; the link is the period row,
            // so it has nothing to rename.
            OperationResult<(ts_DataDutyRosterPeriod, ts_DataAttachment)> result =
                UpdateAttachmentAndAttachmentLink(request.DutyRosterPeriodStatusAttachment.DutyRosterPeriodStatusAttachmentId,
                    userResult.ReturnValue,
                    (attachment, attachmentLink) =>
                    {
                        attachment.AttachmentName = request.DutyRosterPeriodStatusAttachment.Name;
                    });

            if (!result.Success)
                return new UpdateDutyRosterPeriodStatusAttachmentResponse
                {
                    Success = false,
                    Message = result.Message
                };

            return new UpdateDutyRosterPeriodStatusAttachmentResponse
            {
                Success = true,
                DutyRosterPeriodStatusAttachment = GetDutyRosterPeriodStatusAttachment(result.ReturnValue)
            };
        }

        public UpdateDutyRosterPeriodStatusAttachmentDataResponse UpdateDutyRosterPeriodStatusAttachmentData(UpdateDutyRosterPeriodStatusAttachmentDataRequest request)
        {
            Jalbenov4Utilities.Initialize();

            OperationResult<ts_DataUser> userResult = GetAuthenticatedUser();

            if (!userResult.Success)
                return new UpdateDutyRosterPeriodStatusAttachmentDataResponse
                {
                    Success = false,
                    Message = "Unknown User."
                };


            // Passes the new file name and stream for the existing attachment id; the period and
            // attachment pair that comes back is mapped the same way as in Add.
            OperationResult<(ts_DataDutyRosterPeriod DutyRosterPeriodStatus, ts_DataAttachment Attachment)> result =
                UpdateAttachmentData(request.DutyRosterPeriodStatusAttachmentId, userResult.ReturnValue, request.FileName, request.Stream);

            if (!result.Success)
                return new UpdateDutyRosterPeriodStatusAttachmentDataResponse
                {
                    Success = false,
                    Message = result.Message
                };

            return new UpdateDutyRosterPeriodStatusAttachmentDataResponse
            {
                Success = true,
                DutyRosterPeriodStatusAttachment = GetDutyRosterPeriodStatusAttachment(result.ReturnValue)
            };
        }

        public HasDutyRosterPeriodStatusAttachmentsResponse HasDutyRosterPeriodStatusAttachments(HasDutyRosterPeriodStatusAttachmentsRequest request)
        {
            Jalbenov4Utilities.Initialize();

            OperationResult<ts_DataUser> userResult = GetAuthenticatedUser();

            if (!userResult.Success)
                return new HasDutyRosterPeriodStatusAttachmentsResponse
                {
                    Success = false,
                    Message = "Unknown User."
                };


            // Called with the period id only; the user matters here only for passing the
            // authentication check above.
            OperationResult<bool> result = AttachmentParentHasAttachments(request.DutyRosterPeriodStatusId);
            if (!result.Success)
                return new HasDutyRosterPeriodStatusAttachmentsResponse
                {
                    Success = false,
                    Message = result.Message
                };

            return new HasDutyRosterPeriodStatusAttachmentsResponse
            {
                Success = true,
                HasAttachments = result.ReturnValue
            };
        }

        /// <summary>
        /// Category name given to the base for attachments of this service.
        /// </summary>
        protected override string AttachmentStorageCategory => "DutyRosterPeriodStatus";

        /// <summary>
        /// No separate link row is made: the new attachment id is stored on the parent period, and
        /// that same object is returned as the link; attachmentOwnerId is not used.
        /// </summary>
        protected override ts_DataDutyRosterPeriod CreateNewAttachmentLink(ts_DataDutyRosterPeriod attachmentParent, int attachmentId, int? attachmentOwnerId)
        {
            attachmentParent.AttachmentId = attachmentId;
            return attachmentParent;
        }

        protected override OperationResult CanReadAttachmentLinks(ts_DataDutyRosterPeriod attachmentParent, ts_DataUser user)
        {
            // Reading needs only membership: any user group for the department's owner group in
            // the Department area grants it, whatever rights that group has.
            if (user.GetUserGroup(attachmentParent.Department.OwnerGroupId, ts_DataPermission.ts_PermissionArea.Department) != null)
            {
                return OperationResult.Succeeded();
            }

            return OperationResult.Failed("Permission denied");
        }

        [CanBeNull]
        protected override ts_DataDutyRosterPeriod? GetAttachmentParent(ts_DataDutyRosterPeriod attachmentLink)
        {
            return attachmentLink;
        }

        protected override OperationResult CanWriteAttachmentLinks(ts_DataDutyRosterPeriod attachmentParent, ts_DataUser user, int? newAttachmentLinkOwnerId)
        {
            // Writing needs that group to exist and have HasWriteRight; a missing group gives
            // null, and null == true is false, so access is denied.
            if (user.GetUserGroup(attachmentParent.Department.OwnerGroupId, ts_DataPermission.ts_PermissionArea.Department)?.HasWriteRight == true)
            {
                return OperationResult.Succeeded();
            }

            return OperationResult.Failed("Permission denied");
        }

        protected override int GetAttachmentId(ts_DataDutyRosterPeriod attachmentLink)
        {
            // -1 stands for a period without an attachment, since AttachmentId is nullable.
            return attachmentLink.AttachmentId ?? -1;
        }

        protected override ts_DataDutyRosterPeriod GetAttachmentParent(int attachmentParentId)
        {
            // Looks the period up in the data cache by primary key and gives the default, null,
            // when no period has that id.
            return ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataDutyRosterPeriod_C, ts_DataDutyRosterPeriod>(attachmentParentId);
        }

        protected override System.Collections.Generic.IEnumerable<ts_DataDutyRosterPeriod> GetAttachmentParents(int[] attachmentParentIds)
        {
            return ts_evt.DataCache.GetDataByPrimaryKeys<ts_DataDutyRosterPeriod_C, ts_DataDutyRosterPeriod>(attachmentParentIds);
        }

        protected override System.Collections.Generic.IEnumerable<ts_DataDutyRosterPeriod> GetAttachmentLinks(ts_DataDutyRosterPeriod attachmentParent, ts_DataUser user)
        {
            // Each parent has exactly one link, the period itself, for every user.
            return new[]
            {
                attachmentParent
            };
        }

        protected override System.Collections.Generic.IEnumerable<ts_DataDutyRosterPeriod> GetAttachmentLinks(System.Collections.Generic.IEnumerable<ts_DataDutyRosterPeriod> attachmentParents, ts_DataUser user)
        {
            // The same identity mapping for many parents: each parent is its own link, in the same
            // order.
            return attachmentParents;
        }

        private static DutyRosterPeriodStatusAttachment GetDutyRosterPeriodStatusAttachment((ts_DataDutyRosterPeriod DutyRosterPeriodStatus, ts_DataAttachment Attachment) tuple)
        {
            return GetDutyRosterPeriodStatusAttachment(tuple.DutyRosterPeriodStatus, tuple.Attachment);
        }

        private static DutyRosterPeriodStatusAttachment GetDutyRosterPeriodStatusAttachment(ts_DataDutyRosterPeriod dutyRosterPeriodStatusAttachment,
            ts_DataAttachment attachment)
        {
            // Builds the client-facing record from a period and its attachment; Name is the
            // attachment's display name.
            var result = new DutyRosterPeriodStatusAttachment
            {
                DutyRosterPeriodStatusId = dutyRosterPeriodStatusAttachment.DutyRosterPeriodId,
                Name = attachment.AttachmentName
            };
            // The attachment id in the response is also the period id, which matches how Get,
            // Delete and Update requests are passed to the base.
            result.DutyRosterPeriodStatusAttachmentId = dutyRosterPeriodStatusAttachment.DutyRosterPeriodId;

            // Times combine both rows: created is the earlier and modified the later, e.g. an
            // attachment created at 10:00 on a period created at 09:00 reports 09:00, and a period
            // edited at 12:00 after an 11:00 upload reports 12:00.
            result.CreatedOn = Jalbeno.Framework.Tools.ts_DateTime.Min(attachment.CreateAt, dutyRosterPeriodStatusAttachment.CreateAt);
            result.LastModifiedOn = Jalbeno.Framework.Tools.ts_DateTime.Max(attachment.LastModified, dutyRosterPeriodStatusAttachment.LastModified);
            result.FileLength = attachment.FileLength;
            result.OriginalFileName = attachment.OriginalFileName;
            return result;
        }

        public static void Configure(ServiceConfiguration config)
        {
            // WCF calls this public static Configure method on the service class to set up its
            // endpoints; the HTTP setup comes from the shared Configuration helper with the
            // default settings.
            Configuration.ConfigureServiceForHttp<IDutyRosterPeriodStatusAttachmentService>(config, Settings.Default);
        }
    }
}
