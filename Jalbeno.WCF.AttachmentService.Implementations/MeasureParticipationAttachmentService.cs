/*
 * Exposes measure-participation attachments as a WCF service by mapping each contract request onto
 * the generic attachment operations of the AttachmentService base, with the participation as
 * parent and ts_DataMeasureParticipationAttachment as the link record. Every public operation
 * follows the same order: initialise Jalbenov4Utilities, resolve the authenticated user, call one
 * base operation, then wrap its result in a response. The first failure returns Success false with
 * a message. The protected overrides give the base class parent lookup, link creation, link
 * enumeration and the storage category, reading through ts_evt.DataCache or ts_evt.aktConnection.
 * Link and attachment pairs coming back from the base are turned into the
 * MeasureParticipationAttachment data contract by the private mappers.
 */
using System;

namespace Jalbeno.WCF.AttachmentService.Implementations
{
    using System.ServiceModel;
    using System.ServiceModel.Activation;
    using Contracts.ServiceContracts;
    using Contracts.DataContracts;
    using Contracts.MessageContracts;
    using System.Linq;
    using DataClasses.Global;
    using DataClasses.MeasureParticipations;
    using DataClasses.Measures;
    using System.Collections.Generic;
    using WCF.Common;

    /// <summary>
    /// PerCall gives every request a fresh instance, so no state survives between calls. Required
    /// ASP.NET compatibility means the host must enable aspNetCompatibilityEnabled, or WCF refuses
    /// to activate the service.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
    [VerifyDatabaseIdentifier]
    public class MeasureParticipationAttachmentService : AttachmentService<ts_DataMeasureParticipation, ts_DataMeasureParticipationAttachment, ts_DataMeasureParticipationAttachment_C>, IMeasureParticipationAttachmentService
    {
        private readonly global::Common.Logging.ILog m_log;

        /// <summary>
        /// Both dependencies are resolved by the Unity container that
        /// MeasureParticipationAttachmentServiceFactory configures, and both are also handed to the
        /// base class.
        /// </summary>
        public MeasureParticipationAttachmentService(Core.Settings.ISettingsService settingsService, global::Common.Logging.ILog log) : base(settingsService, log)
        {
            m_log = log;
        }

        public GetMeasureParticipationAttachmentResponse GetMeasureParticipationAttachment(GetMeasureParticipationAttachmentRequest request)
        {
            // Every operation calls Initialize first, before the user is resolved or any data is
            // read.
            Jalbenov4Utilities.Initialize();

            var authenticateUserResult = GetAuthenticatedUser();
            // An unresolved user ends the call with the fixed "Unknown User." message before the
            // request is looked at.
            if (authenticateUserResult.Success == false) return new GetMeasureParticipationAttachmentResponse {Success = false, Message = "Unknown User."};
            
            // On success the base returns the link together with its attachment record, and that
            // pair feeds the tuple mapper below; a failure message is passed through unchanged.
            var getAttachmentLinkResult = GetAttachmentAndAttachmentLink(request.MeasureParticipationAttachmentId, authenticateUserResult.ReturnValue);
            if (getAttachmentLinkResult.Success == false) return new GetMeasureParticipationAttachmentResponse {Success = false, Message = getAttachmentLinkResult.Message};

            return new GetMeasureParticipationAttachmentResponse
            {
                MeasureParticipationAttachment = GetMeasureParticipationAttachment(getAttachmentLinkResult.ReturnValue),
                Success = true
            };
        }

        public GetMeasureParticipationAttachmentsResponse GetMeasureParticipationAttachments(GetMeasureParticipationAttachmentsRequest request)
        {
            Jalbenov4Utilities.Initialize();

            var authenticateUserResult = GetAuthenticatedUser();
            if (authenticateUserResult.Success == false) return new GetMeasureParticipationAttachmentsResponse {Success = false, Message = "Unknown User."};
            
            // Yields one (link, attachment) pair per attachment of the participation, and each
            // pair is mapped through the tuple overload, so a participation without attachments
            // gives an empty array.
            var getAttachmentLinkResult = GetParentsAttachmentsAndAttachmentLinks(request.MeasureParticipationId, authenticateUserResult.ReturnValue);
            if (getAttachmentLinkResult.Success == false) return new GetMeasureParticipationAttachmentsResponse {Success = false, Message = getAttachmentLinkResult.Message};

            return new GetMeasureParticipationAttachmentsResponse
            {
                MeasureParticipationAttachments = getAttachmentLinkResult.ReturnValue.Select(GetMeasureParticipationAttachment).ToArray(),
                Success = true
            };
        }

        public GetMeasureParticipationAttachmentDataResponse GetMeasureParticipationAttachmentData(GetMeasureParticipationAttachmentDataRequest request)
        {
            Jalbenov4Utilities.Initialize();

            // Failure responses here still carry an empty MemoryStream instead of null, so the
            // Stream member of the response is always set.
            const string unknownUserMessage = "Unknown User."; 
            var getUserResult = GetAuthenticatedUser();
            if (getUserResult.Success == false) return new GetMeasureParticipationAttachmentDataResponse { Success = false, Message = unknownUserMessage, Stream = new System.IO.MemoryStream() };

            // RangeFrom and RangeTo are passed through to the base to select part of the file, and
            // the opened stream is returned as the response body without being read here.
            var openFileResult = GetAttachmentData(request.MeasureParticipationAttachmentId, getUserResult.ReturnValue, request.RangeFrom, request.RangeTo);
            if (openFileResult.Success == false) return new GetMeasureParticipationAttachmentDataResponse { Success = false, Message = openFileResult.Message, Stream = new System.IO.MemoryStream() };
            
            return new GetMeasureParticipationAttachmentDataResponse
            {
                Success = true,
                Stream = openFileResult.ReturnValue
            };
        }

        public AddMeasureParticipationAttachmentResponse AddMeasureParticipationAttachment(AddMeasureParticipationAttachmentRequest request)
        {
            Jalbenov4Utilities.Initialize();

            var authenticateUserResult = GetAuthenticatedUser();
            if (authenticateUserResult.Success == false) return new AddMeasureParticipationAttachmentResponse {Success = false, Message = "Unknown User."};
            
            var addAttachmentResult = AddAttachmentAndAttachmentLink(request.MeasureParticipationId, authenticateUserResult.ReturnValue, request.FileName, request.Stream);
            // Unlike the other operations, a failure here replaces the base result's message with
            // a fixed text.
            if (addAttachmentResult.Success == false) return new AddMeasureParticipationAttachmentResponse {Success = false, Message = "AddAttachment Failed"};
                      
            return new AddMeasureParticipationAttachmentResponse
            {
                Success = true,
                MeasureParticipationAttachment = GetMeasureParticipationAttachment(addAttachmentResult.ReturnValue)
            };
        }

        public DeleteMeasureParticipationAttachmentResponse DeleteMeasureParticipationAttachment(DeleteMeasureParticipationAttachmentRequest request)
        {
            Jalbenov4Utilities.Initialize();

            var authenticateUserResult = GetAuthenticatedUser();
            if (authenticateUserResult.Success == false) return new DeleteMeasureParticipationAttachmentResponse {Success = false, Message = "Unknown User."};

            // Removes one attachment link and its attachment record, identified by the link id.
            var deleteAttachmentLinkResult = DeleteAttachmentAndAttachmentLink(request.MeasureParticipationAttachmentId, authenticateUserResult.ReturnValue);
            if (deleteAttachmentLinkResult.Success == false) return new DeleteMeasureParticipationAttachmentResponse {Success = false, Message = deleteAttachmentLinkResult.Message};

            return new DeleteMeasureParticipationAttachmentResponse {Success = true};
        }

        public DeleteMeasureParticipationAttachmentsResponse DeleteMeasureParticipationAttachments(DeleteMeasureParticipationAttachmentsRequest request)
        {
            Jalbenov4Utilities.Initialize();

            var authenticateUserResult = GetAuthenticatedUser();
            if (authenticateUserResult.Success == false) return new DeleteMeasureParticipationAttachmentsResponse {Success = false, Message = "Unknown User."};
            
            // Removes every attachment of the participation named in the request, not a single
            // link.
            var deleteAttachmentLinkResult = DeleteAllAttachments(request.MeasureParticipationId, authenticateUserResult.ReturnValue);
            if (deleteAttachmentLinkResult.Success == false) return new DeleteMeasureParticipationAttachmentsResponse {Success = false, Message = deleteAttachmentLinkResult.Message};

            return new DeleteMeasureParticipationAttachmentsResponse {Success = true};
        }

        public UpdateMeasureParticipationAttachmentResponse UpdateMeasureParticipationAttachment(UpdateMeasureParticipationAttachmentRequest request)
        {
            Jalbenov4Utilities.Initialize();

            var authenticateUserResult = GetAuthenticatedUser();
            if (authenticateUserResult.Success == false) return new UpdateMeasureParticipationAttachmentResponse {Success = false, Message = "Unknown User."};

            // The id comes from the contract object inside the request, so a request without
            // MeasureParticipationAttachment throws before the base is called. The lambda is
            // handed to the base, which runs it on the loaded records: the name goes to the shared
            // attachment record, while note and sort go to the link.
            var updateAttachmentLinkResult = UpdateAttachmentAndAttachmentLink(request.MeasureParticipationAttachment.MeasureParticipationAttachmentId, authenticateUserResult.ReturnValue,
                (attachment, attachmentLink) =>
                {
                    attachment.AttachmentName = request.MeasureParticipationAttachment.Name;
                    attachmentLink.Note = request.MeasureParticipationAttachment.Note;
                    attachmentLink.Sort = request.MeasureParticipationAttachment.Sort;
                });
            if (updateAttachmentLinkResult.Success == false) return new UpdateMeasureParticipationAttachmentResponse {Success = false, Message = updateAttachmentLinkResult.Message};

            return new UpdateMeasureParticipationAttachmentResponse {Success = true,MeasureParticipationAttachment = GetMeasureParticipationAttachment(updateAttachmentLinkResult.ReturnValue)};
        }

        public UpdateMeasureParticipationAttachmentDataResponse UpdateMeasureParticipationAttachmentData(UpdateMeasureParticipationAttachmentDataRequest request)
        {
            Jalbenov4Utilities.Initialize();

            var authenticateUserResult = GetAuthenticatedUser();
            if (authenticateUserResult.Success == false) return new UpdateMeasureParticipationAttachmentDataResponse {Success = false, Message = "Unknown User."};

            // Replaces the stored file content and file name of an existing attachment and returns
            // the refreshed pair.
            var updateAttachmentLinkResult = UpdateAttachmentData(request.MeasureParticipationAttachmentId, authenticateUserResult.ReturnValue, request.FileName, request.Stream);
            if (updateAttachmentLinkResult.Success == false) return new UpdateMeasureParticipationAttachmentDataResponse { Success = false, Message = updateAttachmentLinkResult.Message };

            return new UpdateMeasureParticipationAttachmentDataResponse { Success = true, MeasureParticipationAttachment = GetMeasureParticipationAttachment(updateAttachmentLinkResult.ReturnValue)};
        }

        public HasMeasureParticipationAttachmentsResponse HasMeasureParticipationAttachments(HasMeasureParticipationAttachmentsRequest request)
        {
            Jalbenov4Utilities.Initialize();

            var authenticateUserResult = GetAuthenticatedUser();
            if (authenticateUserResult.Success == false) return new HasMeasureParticipationAttachmentsResponse { Success = false, Message = "Unknown User."};

            // Only the participation id is passed here; the resolved user is not used.
            var hasAttachmentsResult = AttachmentParentHasAttachments(request.MeasureParticipationId);
            if (hasAttachmentsResult.Success == false) return new HasMeasureParticipationAttachmentsResponse { Success = false, Message = hasAttachmentsResult.Message };

            return new HasMeasureParticipationAttachmentsResponse
            {
                Success = true, 
                HasAttachments = hasAttachmentsResult.ReturnValue
            };
        }

        /// <summary>
        /// Category name under which the base class keeps the files of this service.
        /// </summary>
        protected override string AttachmentStorageCategory => "MeasureParticipationAttachments";

        /// <summary>
        /// The new link comes from the data cache and gets its attachment id and parent id. Note is
        /// reset to null, and attachmentOwnerId is not used.
        /// </summary>
        protected override ts_DataMeasureParticipationAttachment CreateNewAttachmentLink(ts_DataMeasureParticipation attachmentParent, int attachmentId, int? attachmentOwnerId)
        {
            var result = ts_evt.DataCache.GetDataNew<ts_DataMeasureParticipationAttachment_C, ts_DataMeasureParticipationAttachment>();

            result.AttachmentId = attachmentId;
            result.Note = null;
            result.MeasureParticipationId = attachmentParent.MeasureParticipationId;

            return result;
        }

        protected override Framework.OperationResult CanReadAttachmentLinks(ts_DataMeasureParticipation attachmentParent, DataClasses.Security.ts_DataUser user)
        {
            return Framework.OperationResult.Succeeded();
        }

        /// <summary>
        /// Queries the participation by the link's MeasureParticipationId on the active connection.
        /// FirstOrDefault returns null when no participation has that id, which the CanBeNull
        /// annotation declares.
        /// </summary>
        [Framework.Annotations.CanBeNull]
        protected override ts_DataMeasureParticipation GetAttachmentParent(ts_DataMeasureParticipationAttachment attachmentLink)
        {
            return new ts_DataMeasureParticipation_C(ts_evt.aktConnection, attachmentLink.MeasureParticipationId).FirstOrDefault();
        }

        protected override Framework.OperationResult CanWriteAttachmentLinks(ts_DataMeasureParticipation attachmentParent, DataClasses.Security.ts_DataUser user, int? newAttachmentLinkOwnerId = null)
        {
            return Framework.OperationResult.Succeeded();
        }

        /// <summary>
        /// Lets the base find the attachment record that a link points to.
        /// </summary>
        protected override int GetAttachmentId(ts_DataMeasureParticipationAttachment attachmentLink)
        {
            return attachmentLink.AttachmentId;
        }

        /// <summary>
        /// Reads through the data cache by primary key, whereas the link-based overload above
        /// queries through aktConnection.
        /// </summary>
        protected override ts_DataMeasureParticipation GetAttachmentParent(int attachmentParentId)
        {
            return ts_evt.DataCache.GetDataByPrimaryKey<ts_DataMeasureParticipation_C, ts_DataMeasureParticipation>(attachmentParentId);
        }
            
        /// <summary>
        /// Lazy iterator: each lookup runs only when the caller enumerates that element, in the
        /// order of the input ids, so a duplicated id yields the same parent again.
        /// </summary>
        protected override IEnumerable<ts_DataMeasureParticipation> GetAttachmentParents(int[] attachmentParentIds)
        {
            foreach (var attachmentParentId in attachmentParentIds)
            {
                yield return ts_evt.DataCache.GetDataByPrimaryKey<ts_DataMeasureParticipation_C, ts_DataMeasureParticipation>(attachmentParentId);
            }
        }

        /// <summary>
        /// Builds the link collection for the given parent on the active connection; the user
        /// argument does not filter it.
        /// </summary>
        protected override IEnumerable<ts_DataMeasureParticipationAttachment> GetAttachmentLinks(ts_DataMeasureParticipation attachmentParent, DataClasses.Security.ts_DataUser user)
        {
            return new ts_DataMeasureParticipationAttachment_C(ts_evt.aktConnection, attachmentParent);
        }

        /// <summary>
        /// This tuple form exists so that Select can take the mapper as a method group.
        /// </summary>
        private static MeasureParticipationAttachment GetMeasureParticipationAttachment((ts_DataMeasureParticipationAttachment attachmentLink, ts_DataAttachment attachment) tuple)
        {
            return GetMeasureParticipationAttachment(tuple.attachmentLink, tuple.attachment);
        }
        
        /// <summary>
        /// Identity, note, sort and parent id come from the link, while name, length and original
        /// file name come from the attachment. CreatedOn is the earlier of the two creation times
        /// and LastModifiedOn the later of the two modification times. Example: attachment created
        /// 10:00 and link 10:05 give CreatedOn 10:00; link edited 11:00 and attachment 10:30 give
        /// LastModifiedOn 11:00.
        /// </summary>
        private static MeasureParticipationAttachment GetMeasureParticipationAttachment(ts_DataMeasureParticipationAttachment measureParticipationAttachment, ts_DataAttachment attachment)
        {
            return new MeasureParticipationAttachment
            {
                MeasureParticipationId = measureParticipationAttachment.MeasureParticipationId,
                Name = attachment.AttachmentName,
                MeasureParticipationAttachmentId = measureParticipationAttachment.MeasureParticipationAttachmentId,
                CreatedOn = Framework.Tools.ts_DateTime.Min(attachment.CreateAt, measureParticipationAttachment.CreateAt),
                LastModifiedOn = Framework.Tools.ts_DateTime.Max(attachment.LastModified, measureParticipationAttachment.LastModified),
                FileLength = attachment.FileLength,
                Note = measureParticipationAttachment.Note,
                Sort = measureParticipationAttachment.Sort,
                OriginalFileName = attachment.OriginalFileName
            };
        }
        

        /// <summary>
        /// WCF calls a public static Configure(ServiceConfiguration) on the service class to set it
        /// up in code, and here it applies the shared HTTP setup with the settings from WCF.Common.
        /// </summary>
        public static void Configure(ServiceConfiguration config)
        {
            Configuration.ConfigureServiceForHttp<IMeasureParticipationAttachmentService>(config,
                WCF.Common.Properties.Settings.Default);
        }
                                                                                                                                              
    }
}
