/*
 * Serves a per-call WCF endpoint for reading, adding, updating and deleting file attachments
 * linked to role job steps. The generic AttachmentService base does the shared work, and the
 * protected overrides here tell it how to find a step, create and load link rows, and decide read
 * and write permission. Each public operation follows the same order: initialize utilities,
 * authenticate the caller, call one base method, and turn a failed result into a response with
 * Success false and its message. Successful link and attachment pairs are mapped to the
 * RoleJobStepAttachment data contract. The factory at the end registers the service and its
 * dependencies in a Unity container.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Description;
using Common.Logging;
using Jalbeno.Core.Settings;
using Jalbeno.DataClasses.Dispo.Role;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Security;
using Jalbeno.Framework;
using Jalbeno.Framework.Annotations;
using Jalbeno.Framework.Tools;
using Jalbeno.WCF.AttachmentService.Contracts.DataContracts;
using Jalbeno.WCF.AttachmentService.Contracts.MessageContracts;
using Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts;
using Jalbeno.WCF.Common;
using Unity;

namespace Jalbeno.WCF.AttachmentService.Implementations
{
    /// <summary>
    /// PerCall gives every request its own instance, so nothing set on the object survives between
    /// calls. Required compatibility means the host must run in ASP.NET compatibility mode, or the
    /// service will not open.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
    [VerifyDatabaseIdentifier]
    public class RoleJobStepAttachmentService : AttachmentService<ts_DataRoleJobStep, ts_DataRoleJobStepAttachment, ts_DataRoleJobStepAttachment_C>,
        IRoleJobStepAttachmentService
    {
        /// <summary>
        /// Both dependencies go straight to the base; the factory below registers ISettingsService,
        /// and its log extension supplies ILog.
        /// </summary>
        public RoleJobStepAttachmentService(ISettingsService settingsService, ILog log)
            : base(settingsService, log)
        {

        }

        /// <summary>
        /// Builds a new link row from the data cache without saving it. Note is cleared to null,
        /// and attachmentOwnerId is not used for this parent type.
        /// </summary>
        protected override ts_DataRoleJobStepAttachment CreateNewAttachmentLink(ts_DataRoleJobStep attachmentParent, int attachmentId, int? attachmentOwnerId)
        {
            var attachmentLink = ts_evt.DataCache.GetDataNew<ts_DataRoleJobStepAttachment_C, ts_DataRoleJobStepAttachment>();
            attachmentLink.AttachmentId = attachmentId;
            attachmentLink.Note = null;
            attachmentLink.RoleJobStepId = attachmentParent.RoleJobStepId;

            return attachmentLink;
        }

        protected override ts_DataRoleJobStep GetAttachmentParent(ts_DataRoleJobStepAttachment attachmentLink)
        {
            // FirstOrDefault gives null when no step matches the link's RoleJobStepId.
            return new ts_DataRoleJobStep_C(ts_evt.aktConnection, attachmentLink.RoleJobStepId).FirstOrDefault();
        }

        protected override int GetAttachmentId(ts_DataRoleJobStepAttachment attachmentLink)
        {
            return attachmentLink.AttachmentId;
        }

        protected override OperationResult CanReadAttachmentLinks(ts_DataRoleJobStep attachmentParent, ts_DataUser user)
        {
            // Permission flags come from the user's group for the owning group of the step's role,
            // in the Role permission area.
            var permission = user.GetUserGroup(attachmentParent.Role.OwnerGroupId, ts_DataPermission.ts_PermissionArea.Role);
            // Read rule: a Preparation step needs Costume_T or Costume, and a Scene step needs
            // Props_T or Props. For example, a user holding only Props_T is refused on a
            // Preparation step, because the first branch fails and the Scene branch is never
            // entered.
            if (attachmentParent.RoleJobStepCategory.IsPreparationOrSceneStep ==
                ts_DataRoleJobStepCategory.PreparationOrSceneStep.Preparation)
            {
                if (((CastDataPermissions)permission.OptionsFlag).HasFlag(CastDataPermissions.Costume_T)  ||
                    ((CastDataPermissions)permission.OptionsFlag).HasFlag(CastDataPermissions.Costume))
                {
                    return OperationResult.Succeeded();
                }
            }

            if (attachmentParent.RoleJobStepCategory.IsPreparationOrSceneStep ==
                ts_DataRoleJobStepCategory.PreparationOrSceneStep.Scene)
            {

                if (((CastDataPermissions)permission.OptionsFlag).HasFlag(CastDataPermissions.Props_T) ||
                    ((CastDataPermissions)permission.OptionsFlag).HasFlag(CastDataPermissions.Props))
                {
                    return OperationResult.Succeeded();
                }
            }
            // Reached for a missing flag and for any category other than Preparation or Scene. The
            // category value goes into the message to show which branch applied.
            return OperationResult.Failed($"Permission CanReadAttachmentLinks denied. IsCostumeStep: {attachmentParent.RoleJobStepCategory.IsPreparationOrSceneStep}");
        }

        /// <summary>
        /// Write rule is stricter than read: only the full Costume or Props flag passes, so the _T
        /// flags allow reading only. newAttachmentLinkOwnerId is ignored.
        /// </summary>
        protected override OperationResult CanWriteAttachmentLinks(ts_DataRoleJobStep attachmentParent, ts_DataUser user,
            int? newAttachmentLinkOwnerId)
        {
            var permission = user.GetUserGroup(attachmentParent.Role.OwnerGroupId, ts_DataPermission.ts_PermissionArea.Role);
            if (attachmentParent.RoleJobStepCategory.IsPreparationOrSceneStep ==
                ts_DataRoleJobStepCategory.PreparationOrSceneStep.Preparation)
            {
                if (((CastDataPermissions)permission.OptionsFlag).HasFlag(CastDataPermissions.Costume))
                {
                    return OperationResult.Succeeded();
                }
            }

            if (attachmentParent.RoleJobStepCategory.IsPreparationOrSceneStep ==
                ts_DataRoleJobStepCategory.PreparationOrSceneStep.Scene)
            {

                if (((CastDataPermissions)permission.OptionsFlag).HasFlag(CastDataPermissions.Props))
                {
                    return OperationResult.Succeeded();
                }
            }
            return OperationResult.Failed($"Permission CanWriteAttachmentLinks denied. IsCostumeStep: {attachmentParent.RoleJobStepCategory.IsPreparationOrSceneStep}");
        }

        /// <summary>
        /// Returns null when no step has this id, as the annotation marks.
        /// </summary>
        [CanBeNull]
        protected override ts_DataRoleJobStep GetAttachmentParent(int attachmentParentId)
        {
            return new ts_DataRoleJobStep_C(ts_evt.aktConnection, attachmentParentId).FirstOrDefault();
        }

        protected override IEnumerable<ts_DataRoleJobStep> GetAttachmentParents(int[] attachmentParentIds)
        {
            // Loads all requested steps through one collection built from the whole id array.
            return new ts_DataRoleJobStep_C(ts_evt.aktConnection, attachmentParentIds);
        }

        /// <summary>
        /// The user argument is not used. Every link that the collection loads for this step is
        /// returned.
        /// </summary>
        protected override IEnumerable<ts_DataRoleJobStepAttachment> GetAttachmentLinks(ts_DataRoleJobStep attachmentParent,
              ts_DataUser user)
        {
            var attachmentLinks = new ts_DataRoleJobStepAttachment_C(ts_evt.aktConnection, attachmentParent);

            return attachmentLinks;

        }

        /// <summary>
        /// Fixed category name that this service hands to the base for role job step attachments.
        /// </summary>
        protected override string AttachmentStorageCategory => "RoleJobStep";

        protected override IEnumerable<ts_DataRoleJobStepAttachment> GetAttachmentLinks(IEnumerable<ts_DataRoleJobStep> attachmentParents, ts_DataUser user)
        {
            // ToList enumerates the parents once before the collection constructor runs, so a lazy
            // sequence is not evaluated again.
            var attachmentLinks = new ts_DataRoleJobStepAttachment_C(ts_evt.aktConnection, attachmentParents.ToList());

            return attachmentLinks;
        }

        public GetRoleJobStepAttachmentResponse GetRoleJobStepAttachment(GetRoleJobStepAttachmentRequest request)
        {
            // Initialization runs first in every operation, before authentication or any data
            // access.
            Jalbenov4Utilities.Initialize();

            var user = GetAuthenticatedUser();
            if (!user.Success)
                return new GetRoleJobStepAttachmentResponse { Success = false, Message = user.Message };

            // On success the base returns the link together with its attachment, and the pair is
            // mapped to the contract.
            var getAttachmentResult = GetAttachmentAndAttachmentLink(request.RoleJobStepAttachmentId, user.ReturnValue);
            if (!getAttachmentResult.Success)
                return new GetRoleJobStepAttachmentResponse { Success = false, Message = getAttachmentResult.Message };

            return new GetRoleJobStepAttachmentResponse
            {
                RoleJobStepAttachment = GetRoleJobStepAttachment(getAttachmentResult.ReturnValue),
                Success = true
            };
        }

        public GetRoleJobStepAttachmentsResponse GetRoleJobStepAttachments(GetRoleJobStepAttachmentsRequest request)
        {
            Jalbenov4Utilities.Initialize();

            var user = GetAuthenticatedUser();
            if (!user.Success)
                return new GetRoleJobStepAttachmentsResponse { Success = false, Message = user.Message };

            var getAttachmentsResult = GetParentsAttachmentsAndAttachmentLinks(request.RoleJobStepId, user.ReturnValue);
            if (!getAttachmentsResult.Success)
                return new GetRoleJobStepAttachmentsResponse { Success = false, Message = getAttachmentsResult.Message };

            return new GetRoleJobStepAttachmentsResponse
            {
                RoleJobStepAttachments = getAttachmentsResult.ReturnValue.Select(GetRoleJobStepAttachment).ToArray(),
                Success = true
            };
        }

        public GetRoleJobStepAttachmentDataResponse GetRoleJobStepAttachmentData(GetRoleJobStepAttachmentDataRequest request)
        {
            Jalbenov4Utilities.Initialize();

            var user = GetAuthenticatedUser();
            // Failed responses still carry an empty MemoryStream instead of null, so the caller
            // always gets a readable stream body.
            if (!user.Success)
                return new GetRoleJobStepAttachmentDataResponse()
                {
                    Success = false,
                    Message = user.Message,
                    Stream = new MemoryStream()
                };

            // RangeFrom and RangeTo are passed through unchanged to let the base return only part
            // of the file's data.
            var getAttachmentDataResult = GetAttachmentData(request.RoleJobStepAttachmentId, user.ReturnValue, request.RangeFrom, request.RangeTo);
            if (!getAttachmentDataResult.Success)
                return new GetRoleJobStepAttachmentDataResponse()
                {
                    Success = false,
                    Message = getAttachmentDataResult.Message,
                    Stream = new MemoryStream()
                };

            return new GetRoleJobStepAttachmentDataResponse()
            {
                Success = true,
                Stream = getAttachmentDataResult.ReturnValue
            };
        }

        public AddRoleJobStepAttachmentResponse AddRoleJobStepAttachment(AddRoleJobStepAttachmentRequest request)
        {
            Jalbenov4Utilities.Initialize();

            var user = GetAuthenticatedUser();
            if (!user.Success)
                return new AddRoleJobStepAttachmentResponse { Success = false, Message = user.Message };

            // FileName and the uploaded stream go to the base together with the step id; the new
            // pair it returns is mapped for the response.
            var addAttachmentResult = AddAttachmentAndAttachmentLink(request.RoleJobStepId, user.ReturnValue, request.FileName, request.Stream);
            if (!addAttachmentResult.Success)
                return new AddRoleJobStepAttachmentResponse { Success = false, Message = addAttachmentResult.Message };

            return new AddRoleJobStepAttachmentResponse
            {
                Success = true,
                RoleJobStepAttachment = GetRoleJobStepAttachment(addAttachmentResult.ReturnValue),
            };
        }

        public DeleteRoleJobStepAttachmentResponse DeleteRoleJobStepAttachment(DeleteRoleJobStepAttachmentRequest request)
        {
            Jalbenov4Utilities.Initialize();

            var user = GetAuthenticatedUser();
            if (!user.Success)
                return new DeleteRoleJobStepAttachmentResponse { Success = false, Message = user.Message };

            // Removes a single attachment link by its id; the response carries only success or the
            // failure message.
            OperationResult result = DeleteAttachmentAndAttachmentLink(request.RoleJobStepAttachmentId, user.ReturnValue);
            if (!result.Success)
                return new DeleteRoleJobStepAttachmentResponse() { Success = false, Message = result.Message };

            return new DeleteRoleJobStepAttachmentResponse()
            {
                Success = true
            };
        }

        public DeleteRoleJobStepAttachmentsResponse DeleteRoleJobStepAttachments(DeleteRoleJobStepAttachmentsRequest request)
        {
            Jalbenov4Utilities.Initialize();
            var user = GetAuthenticatedUser();
            if (!user.Success)
                return new DeleteRoleJobStepAttachmentsResponse { Success = false, Message = user.Message };

            // Removes every attachment of the given step in one base call.
            OperationResult result = DeleteAllAttachments(request.RoleJobStepId, user.ReturnValue);
            if (!result.Success)
                return new DeleteRoleJobStepAttachmentsResponse() { Success = false, Message = result.Message };

            return new DeleteRoleJobStepAttachmentsResponse()
            {
                Success = true
            };
        }

        public UpdateRoleJobStepAttachmentResponse UpdateRoleJobStepAttachment(UpdateRoleJobStepAttachmentRequest request)
        {
            Jalbenov4Utilities.Initialize();

            var user = GetAuthenticatedUser();
            if (!user.Success)
                return new UpdateRoleJobStepAttachmentResponse { Success = false, Message = user.Message };

            // The lambda applies the edits: the name is written to the shared attachment, while
            // Note and Sort are written to the step's link row. request.RoleJobStepAttachment must
            // not be null, because its id is read before the call.
            var updateAttachmentResult = UpdateAttachmentAndAttachmentLink(request.RoleJobStepAttachment.RoleJobStepAttachmentId, user.ReturnValue,
(attachment, attachmentLink) =>
                {
                    attachment.AttachmentName = request.RoleJobStepAttachment.Name;

                    attachmentLink.Note = request.RoleJobStepAttachment.Note;
                    attachmentLink.Sort = request.RoleJobStepAttachment.Sort;
                });
            if (!updateAttachmentResult.Success)
                return new UpdateRoleJobStepAttachmentResponse { Success = false, Message = updateAttachmentResult.Message };

            return new UpdateRoleJobStepAttachmentResponse
            {
                Success = true,
                RoleJobStepAttachment = GetRoleJobStepAttachment(updateAttachmentResult.ReturnValue),
            };
        }

        public UpdateRoleJobStepAttachmentDataResponse UpdateRoleJobStepAttachmentData(UpdateRoleJobStepAttachmentDataRequest request)
        {
            Jalbenov4Utilities.Initialize();

            var user = GetAuthenticatedUser();
            if (!user.Success)
                return new UpdateRoleJobStepAttachmentDataResponse { Success = false, Message = user.Message };

            // Replaces the stored file content and name for an existing link and returns the
            // updated pair.
            var updateAttachmentDataResult = UpdateAttachmentData(request.RoleJobStepAttachmentId, user.ReturnValue, request.FileName, request.Stream);
            if (!updateAttachmentDataResult.Success)
                return new UpdateRoleJobStepAttachmentDataResponse { Success = false, Message = updateAttachmentDataResult.Message };

            return new UpdateRoleJobStepAttachmentDataResponse
            {
                Success = true,
                RoleJobStepAttachment = GetRoleJobStepAttachment(updateAttachmentDataResult.ReturnValue),
            };
        }

        public HasRoleJobStepAttachmentsResponse HasRoleJobStepAttachments(HasRoleJobStepAttachmentsRequest request)
        {
            Jalbenov4Utilities.Initialize();

            var user = GetAuthenticatedUser();
            if (!user.Success)
                return new HasRoleJobStepAttachmentsResponse { Success = false, Message = user.Message };

            // Only the step id is passed, with no user, so this check does not go through the
            // read-permission override above.
            var result = AttachmentParentHasAttachments(request.RoleJobStepId);
            if (!result.Success)
                return new HasRoleJobStepAttachmentsResponse { Success = false, Message = result.Message };

            return new HasRoleJobStepAttachmentsResponse
            {
                Success = true,
                HasAttachments = result.ReturnValue
            };
        }

        #region (private)

        /// <summary>
        /// Adapter that lets Select pass the base's tuples directly to the mapper below.
        /// </summary>
        private static RoleJobStepAttachment GetRoleJobStepAttachment((ts_DataRoleJobStepAttachment RoleJobStepAttachment, ts_DataAttachment attachment) tuple)
        {
            return GetRoleJobStepAttachment(tuple.RoleJobStepAttachment, tuple.attachment);
        }

        /// <summary>
        /// Merges two rows into one contract. Name, file length and original file name come from
        /// the attachment, while ids, Note and Sort come from the link. CreatedOn takes the earlier
        /// creation time and LastModifiedOn the later modification time. For example, if the
        /// attachment was created before its link but the link was edited last, both dates are
        /// taken from different rows.
        /// </summary>
        private static RoleJobStepAttachment GetRoleJobStepAttachment(ts_DataRoleJobStepAttachment roleJobStepAttachment, ts_DataAttachment attachment)
        {
            return new RoleJobStepAttachment
            {
                RoleJobStepId = roleJobStepAttachment.RoleJobStepId,
                Name = attachment.AttachmentName,
                RoleJobStepAttachmentId = roleJobStepAttachment.RoleJobStepAttachmentId,
                CreatedOn = ts_DateTime.Min(attachment.CreateAt, roleJobStepAttachment.CreateAt),
                LastModifiedOn = ts_DateTime.Max(attachment.LastModified, roleJobStepAttachment.LastModified),
                FileLength = attachment.FileLength,
                Note = roleJobStepAttachment.Note,
                OriginalFileName = attachment.OriginalFileName,
                Sort = roleJobStepAttachment.Sort,
            };
        }

        #endregion

        /// <summary>
        /// WCF calls a public static Configure(ServiceConfiguration) method on the service type to
        /// set it up in code. Here it applies the HTTP setup for the contract from the common
        /// settings, passing null as the third argument.
        /// </summary>
        public static void Configure(ServiceConfiguration config)
        {
            Configuration.ConfigureServiceForHttp<IRoleJobStepAttachmentService>(config, Common.Properties.Settings.Default, null);
        }
    }

    /// <summary>
    /// Host factory that builds the service through Unity; the JWT authorization manager comes from
    /// the base factory type.
    /// </summary>
    public class RoleJobStepAttachmentServiceFactory : JwtAuthorizationManagerUnityServiceHostFactory
    {
        protected override void ConfigureContainer(Unity.IUnityContainer container)
        {
            // Initialization runs before registration, matching the order used in every service
            // operation.
            Jalbenov4Utilities.Initialize();

            // The log extension supplies the ILog constructor argument, which has no explicit
            // registration here.
            container.AddNewExtension<Jalbeno.Framework.Logging.Unity.LogExtension>();
            container.RegisterType<ISettingsService, SettingsService>();
            // Maps the contract to this class, so each per-call instance is created by the
            // container with its constructor dependencies.
            container.RegisterType<IRoleJobStepAttachmentService, RoleJobStepAttachmentService>();
        }
    }
}
