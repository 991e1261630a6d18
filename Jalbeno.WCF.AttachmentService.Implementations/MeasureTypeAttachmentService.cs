/*
 * Serves attachments of measure types over a WCF HTTP endpoint. Every public operation follows the
 * same path: initialize the utility layer, resolve the authenticated user, call a generic
 * base-class helper, and turn its OperationResult into a contract response with Success and
 * Message. The protected overrides give that base class the measure-type specifics: the storage
 * category, how a new link row is built, how parents and links are loaded, and the read and write
 * permission checks. Link and attachment pairs returned by the helpers become the
 * MeasureTypeAttachment contract through a pair of static converters.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Collections.Generic;

using Common.Logging;

using Jalbeno.Core.Settings;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.MeasureTypes;
using Jalbeno.DataClasses.Measures;
using Jalbeno.DataClasses.Security;
using Jalbeno.Framework;
using Jalbeno.Framework.Annotations;
using Jalbeno.Framework.Tools;
using Jalbeno.WCF.AttachmentService.Contracts.DataContracts;
using Jalbeno.WCF.AttachmentService.Contracts.MessageContracts;
using Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts;
using Jalbeno.WCF.Common;
using Jalbeno.WCF.Common.Properties;

namespace Jalbeno.WCF.AttachmentService.Implementations
{
    /// <summary>
    /// PerCall makes WCF build a new instance, with freshly resolved dependencies, for every
    /// request, so fields never carry state between calls. Because the compatibility mode is
    /// Required, the host must enable ASP.NET compatibility or the service will not activate.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    [AspNetCompatibilityRequirements(RequirementsMode  = AspNetCompatibilityRequirementsMode.Required)]
    [VerifyDatabaseIdentifier]
    public class MeasureTypeAttachmentService : AttachmentService<ts_DataMeasureType, ts_DataMeasureTypeAttachment, ts_DataMeasureTypeAttachment_C>, IMeasureTypeAttachmentService
    {
        private readonly ILog m_log;

        /// <summary>
        /// Both dependencies come from the Unity container set up in
        /// MeasureTypeAttachmentServiceFactory; the log goes to the base constructor and is also
        /// kept in m_log.
        /// </summary>
        public MeasureTypeAttachmentService(ISettingsService settingsService, ILog log)
            : base(settingsService, log)
        {
            m_log = log;
        }

        #region Service Methods

        public GetMeasureTypeAttachmentResponse GetMeasureTypeAttachment(GetMeasureTypeAttachmentRequest request)
        {
            // Every operation runs this initialization first, before authentication or any data
            // access.
            Jalbenov4Utilities.Initialize();

            var userResult = GetAuthenticatedUser();
            // The caller sees only the fixed text "Unknown User."; the authentication result's own
            // message is not passed on.
            if (!userResult.Success) {
                return new GetMeasureTypeAttachmentResponse
                           {
                               Success = false,
                               Message = "Unknown User."
                           };
            }

            // The helper returns the link and its attachment as a pair; on failure its message is
            // passed through unchanged.
            var attachmentAndAttachmentLinkResult = GetAttachmentAndAttachmentLink(request.MeasureTypeAttachmentId, userResult.ReturnValue, false);
            if (!attachmentAndAttachmentLinkResult.Success) {
                return new GetMeasureTypeAttachmentResponse
                           {
                               Success = false,
                               Message = attachmentAndAttachmentLinkResult.Message
                           };
            }
            
            return new GetMeasureTypeAttachmentResponse
                       {
                           MeasureTypeAttachment = GetMeasureTypeAttachment(attachmentAndAttachmentLinkResult.ReturnValue),
                           
                           Success = true
                       };
        }

        public GetMeasureTypeAttachmentsResponse GetMeasureTypeAttachments(GetMeasureTypeAttachmentsRequest request)
        {
            Jalbenov4Utilities.Initialize();

            OperationResult<ts_DataUser> userResult = GetAuthenticatedUser();
            if (!userResult.Success) {
                return new GetMeasureTypeAttachmentsResponse
                           {
                               Success = false,
                               Message = "Unknown User."
                           };
            }

            // On success the helper returns one link and attachment pair for each attachment of
            // the measure type.
            var attachmentsAndAttachmentLinksResult = GetParentsAttachmentsAndAttachmentLinks(request.MeasureTypeId, userResult.ReturnValue);
            if (!attachmentsAndAttachmentLinksResult.Success) {
                return new GetMeasureTypeAttachmentsResponse
                           {
                               Success = false,
                               Message = attachmentsAndAttachmentLinksResult.Message
                           };
            }
            
            // Select keeps the helper's order and maps each pair through the tuple overload; an
            // empty result gives an empty array, not null.
            return new GetMeasureTypeAttachmentsResponse
                       {
                           MeasureTypeAttachments = attachmentsAndAttachmentLinksResult.ReturnValue.Select(GetMeasureTypeAttachment).ToArray(),
                           Success = true
                       };
        }

        public GetMeasureTypeAttachmentDataResponse GetMeasureTypeAttachmentData(GetMeasureTypeAttachmentDataRequest request)
        {
            Jalbenov4Utilities.Initialize();

            var userResult = GetAuthenticatedUser();
            if (!userResult.Success) {
                return new GetMeasureTypeAttachmentDataResponse
                           {
                               Success = false,
                               Message = "Unknown User.",
                               Stream = new MemoryStream()
                           };
            }

            // RangeFrom and RangeTo are forwarded unchanged, so GetAttachmentData decides how a
            // partial read is handled.
            var dataResult = GetAttachmentData(request.MeasureTypeAttachmentId, userResult.ReturnValue, request.RangeFrom, request.RangeTo);
            if (!dataResult.Success) {
                                return new GetMeasureTypeAttachmentDataResponse
                           {
                               Success = false,
                               Message = dataResult.Message,
                               Stream = new MemoryStream()
                };
            }
            

            return new GetMeasureTypeAttachmentDataResponse
            {
                Success = true,
                Stream = dataResult.ReturnValue
            };
        }

        public AddMeasureTypeAttachmentResponse AddMeasureTypeAttachment(AddMeasureTypeAttachmentRequest request)
        {
            Jalbenov4Utilities.Initialize();

            var userResult = GetAuthenticatedUser();
            if (!userResult.Success)
            {
                return new AddMeasureTypeAttachmentResponse
                {
                    Success = false,
                    Message = "Unknown User."
                };
            }

            // The file name and the request stream are passed together with the parent
            // MeasureTypeId, so the new attachment is linked to that measure type.
            var attachmentAndAttachmentLinkResult = AddAttachmentAndAttachmentLink(request.MeasureTypeId, userResult.ReturnValue, request.FileName, request.Stream);
            if (!attachmentAndAttachmentLinkResult.Success)
            {
                // The helper's failure message is replaced by the fixed "AddAttachment Failed", so
                // the reason is not reported to the caller.
                return new AddMeasureTypeAttachmentResponse
                {
                    Success = false,
                    Message = "AddAttachment Failed"
                };
            }

            return new AddMeasureTypeAttachmentResponse
                       {
                           Success = true,
                           MeasureTypeAttachment = GetMeasureTypeAttachment(attachmentAndAttachmentLinkResult.ReturnValue)
                       };
        }

        public DeleteMeasureTypeAttachmentResponse DeleteMeasureTypeAttachment(DeleteMeasureTypeAttachmentRequest request)
        {
            Jalbenov4Utilities.Initialize();

            OperationResult<ts_DataUser> userResult = GetAuthenticatedUser();
            if (!userResult.Success) {
                return new DeleteMeasureTypeAttachmentResponse
                           {
                               Success = false,
                               Message = "Unknown User."
                           };
            }

            // Removes a single link, addressed by its link id rather than by the measure type.
            var result = DeleteAttachmentAndAttachmentLink(request.MeasureTypeAttachmentId, userResult.ReturnValue);
            if (!result.Success) {
                return new DeleteMeasureTypeAttachmentResponse
                {
                    Success = false,
                    Message = result.Message
                };
            }

            return new DeleteMeasureTypeAttachmentResponse
            {
                Success = true
            };
        }

        public DeleteMeasureTypeAttachmentsResponse DeleteMeasureTypeAttachments(DeleteMeasureTypeAttachmentsRequest request)
        {
            Jalbenov4Utilities.Initialize();

            OperationResult<ts_DataUser> userResult = GetAuthenticatedUser();
            if (!userResult.Success) {
                return new DeleteMeasureTypeAttachmentsResponse
                           {
                               Success = false,
                               Message = "Unknown User."
                           };
            }

            // Removes every attachment of the measure type given by MeasureTypeId.
            var result = DeleteAllAttachments(request.MeasureTypeId, userResult.ReturnValue);
            if (!result.Success) {
                return new DeleteMeasureTypeAttachmentsResponse
                {
                    Success = false,
                    Message = result.Message
                };
            }

            return new DeleteMeasureTypeAttachmentsResponse
            {
                Success = true
            };
        }

        public UpdateMeasureTypeAttachmentResponse UpdateMeasureTypeAttachment(UpdateMeasureTypeAttachmentRequest request)
        {
            Jalbenov4Utilities.Initialize();

            var userResult = GetAuthenticatedUser();
            if (!userResult.Success) {
                return new UpdateMeasureTypeAttachmentResponse
                {
                    Success = false,
                    Message = "Unknown User."
                };
            }

            // request.MeasureTypeAttachment must not be null, since its id is read before any
            // check. The callback is given to the base helper, which passes in the two entities to
            // change; the result tuple is ordered link first, then attachment.
            OperationResult<(ts_DataMeasureTypeAttachment, ts_DataAttachment)> result = UpdateAttachmentAndAttachmentLink(request.MeasureTypeAttachment.MeasureTypeAttachmentId, userResult.ReturnValue, (attachment, attachmentLink) =>
                {
                    // The name goes to the callback's first argument and Note and Sort to its
                    // second; other fields of the incoming contract, such as MeasureTypeId, are
                    // not applied.
                    attachment.AttachmentName = request.MeasureTypeAttachment.Name;
                    attachmentLink.Note = request.MeasureTypeAttachment.Note;
                    attachmentLink.Sort = request.MeasureTypeAttachment.Sort;
                });
            
            if (!result.Success) {
                return new UpdateMeasureTypeAttachmentResponse
                {
                    Success = false,
                    Message = result.Message
                };
            }
            return new UpdateMeasureTypeAttachmentResponse
            {
                Success = true,
                MeasureTypeAttachment = GetMeasureTypeAttachment(result.ReturnValue)
            };
        }

        public UpdateMeasureTypeAttachmentDataResponse UpdateMeasureTypeAttachmentData(UpdateMeasureTypeAttachmentDataRequest request)
        {
            Jalbenov4Utilities.Initialize();

            var userResult = GetAuthenticatedUser();
            if (!userResult.Success) {
                return new UpdateMeasureTypeAttachmentDataResponse
                {
                    Success = false,
                    Message = "Unknown User."
                };
            }

            // Replaces the stored content of an existing attachment with the new stream and file
            // name, and returns the updated pair for mapping.
            var updatedAttachmentResult = UpdateAttachmentData(request.MeasureTypeAttachmentId, userResult.ReturnValue, request.FileName, request.Stream);
            if (!updatedAttachmentResult.Success) {
                return new UpdateMeasureTypeAttachmentDataResponse
                {
                    Success = false,
                    Message = updatedAttachmentResult.Message
                };
            }

            return new UpdateMeasureTypeAttachmentDataResponse
                       {
                           Success = true,
                           MeasureTypeAttachment = GetMeasureTypeAttachment(updatedAttachmentResult.ReturnValue)
                       };
        }
        
        public HasMeasureTypeAttachmentsResponse HasMeasureTypeAttachments(HasMeasureTypeAttachmentsRequest request)
        {
            Jalbenov4Utilities.Initialize();

            OperationResult<ts_DataUser> userResult = GetAuthenticatedUser();
            if (!userResult.Success) {
                return new HasMeasureTypeAttachmentsResponse
                           {
                               Success = false,
                               Message = "Unknown User."
                           };
            }

            // Only the measure type id is passed, so the answer is the same for every
            // authenticated user; the user check above only gates the call.
            var result = AttachmentParentHasAttachments(request.MeasureTypeId);
            if (!result.Success) {
                return new HasMeasureTypeAttachmentsResponse
                           {
                               Success = false,
                               Message = result.Message
                           };
            }

            return new HasMeasureTypeAttachmentsResponse
                       {
                           Success = true,
                           HasAttachments = result.ReturnValue
                       };

        }
        #endregion Service Methods

        /// <summary>
        /// Constant category the base class receives for every attachment handled by this service.
        /// </summary>
        protected override string AttachmentStorageCategory { get { return "MeasureTypeAttachments"; } }

        protected override ts_DataMeasureTypeAttachment CreateNewAttachmentLink(ts_DataMeasureType attachmentParent, int attachmentId, int? attachmentOwnerId)
        {
            // The new link comes from the data cache's GetDataNew. Only AttachmentId, Note and
            // MeasureTypeId are set here; attachmentOwnerId is not used and Sort keeps the new
            // object's default.
            var newMeasureTypeAttachment = ts_evt.DataCache.GetDataNew<ts_DataMeasureTypeAttachment_C, ts_DataMeasureTypeAttachment>();
            newMeasureTypeAttachment.AttachmentId = attachmentId;
            newMeasureTypeAttachment.Note = null;
            newMeasureTypeAttachment.MeasureTypeId = attachmentParent.MeasureTypeId;
            return newMeasureTypeAttachment;
        }

        /// <summary>
        /// Never refuses: any authenticated user may read the links of any measure type.
        /// </summary>
        protected override OperationResult CanReadAttachmentLinks(ts_DataMeasureType attachmentParent, ts_DataUser user)
        {
            return OperationResult.Succeeded();
        }

        [CanBeNull]
        protected override ts_DataMeasureType GetAttachmentParent(ts_DataMeasureTypeAttachment attachmentLink)
        {
            // Queries the active connection for the parent; FirstOrDefault gives null when no
            // measure type has the link's MeasureTypeId, which is why the result is marked
            // CanBeNull.
            return new ts_DataMeasureType_C(ts_evt.aktConnection, attachmentLink.MeasureTypeId).FirstOrDefault();
        }

        /// <summary>
        /// Never refuses either, whatever the user or newAttachmentLinkOwnerId, so writes are gated
        /// only by authentication.
        /// </summary>
        protected override OperationResult CanWriteAttachmentLinks(ts_DataMeasureType attachmentParent, ts_DataUser user, int? newAttachmentLinkOwnerId)
        {
            return OperationResult.Succeeded();
        }

        protected override int GetAttachmentId(ts_DataMeasureTypeAttachment attachmentLink)
        {
            return attachmentLink.AttachmentId;
        }

        protected override ts_DataMeasureType GetAttachmentParent(int attachmentParentId)
        {
            // Looks the parent up by primary key through the data cache, unlike the link-based
            // overload, which queries the connection.
            return ts_evt.DataCache.GetDataByPrimaryKey<ts_DataMeasureType_C, ts_DataMeasureType>(attachmentParentId);
        }

        protected override IEnumerable<ts_DataMeasureType> GetAttachmentParents(int[] attachmentParentIds)
        {
            // As an iterator, the lookups run only when the result is enumerated, one per id and
            // in the given order; a repeated id yields its parent again, and an empty array yields
            // nothing.
            foreach (int parentId in attachmentParentIds) {
                yield return ts_evt.DataCache.GetDataByPrimaryKey<ts_DataMeasureType_C, ts_DataMeasureType>(parentId);
            }
        }

        protected override IEnumerable<ts_DataMeasureTypeAttachment> GetAttachmentLinks(ts_DataMeasureType attachmentParent, ts_DataUser user)
        {
            // The user is not used, so every link of the parent is returned, read through the
            // active connection.
            return new ts_DataMeasureTypeAttachment_C(ts_evt.aktConnection, attachmentParent);
        }

        private static MeasureTypeAttachment GetMeasureTypeAttachment((ts_DataMeasureTypeAttachment, ts_DataAttachment) tuple)
        {
            // Unpacks the link and attachment pair so it can be used directly in Select and on
            // helper results.
            return GetMeasureTypeAttachment(tuple.Item1, tuple.Item2);
        }

        private static MeasureTypeAttachment GetMeasureTypeAttachment(ts_DataMeasureTypeAttachment measureTypeAttachment, ts_DataAttachment attachment)
        {
            // Name, FileLength and OriginalFileName come from the attachment; the ids, Note and
            // Sort come from the link. CreatedOn is the earlier and LastModifiedOn the later of
            // the two records' times: attachment created 09:00 and link 09:05 gives 09:00,
            // attachment modified 10:00 and link 11:30 gives 11:30.
            return new MeasureTypeAttachment
                       {
                           MeasureTypeId = measureTypeAttachment.MeasureTypeId,
                           Name = attachment.AttachmentName,
                           MeasureTypeAttachmentId = measureTypeAttachment.MeasureTypeAttachmentId,
                           CreatedOn = ts_DateTime.Min(attachment.CreateAt, measureTypeAttachment.CreateAt),
                           LastModifiedOn = ts_DateTime.Max(attachment.LastModified, measureTypeAttachment.LastModified),
                           FileLength = attachment.FileLength,
                           Note = measureTypeAttachment.Note,
                           Sort = measureTypeAttachment.Sort,
                           OriginalFileName = attachment.OriginalFileName
                       };
        }

        /// <summary>
        /// Configure Service Host
        /// </summary>
        /// <param name="config">The service configuration</param>
        public static void Configure(ServiceConfiguration config)
        {
            // WCF calls a public static Configure(ServiceConfiguration) on the service class while
            // building the host; this sets up HTTP endpoints for IMeasureTypeAttachmentService
            // from the default Settings.
            Configuration.ConfigureServiceForHttp<IMeasureTypeAttachmentService>(
                    config, 
                    Settings.Default);
        }

    }
}
