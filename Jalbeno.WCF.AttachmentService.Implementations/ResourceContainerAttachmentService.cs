/*
 * A WCF service exposes attachment operations for resource containers by overriding the hooks of
 * the generic AttachmentService base and calling its helpers. Every public operation follows the
 * same order: initialize utilities, authenticate the caller, delegate to a base helper, then map
 * the result into a response, turning any failure into Success = false with a message. The
 * overrides decide how link records are built, how parent containers and links are loaded through
 * the active connection, and which group permissions allow reading or writing. Results come back
 * as link-and-attachment pairs and are merged into ResourceContainerAttachment contracts. A
 * Unity-based host factory registers the service and its dependencies.
 */
namespace Jalbeno.WCF.AttachmentService.Implementations {
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.ServiceModel;
    using System.ServiceModel.Activation;
    using global::Common.Logging;
    using Core.Settings;
    using Framework;
    using Framework.Tools;
    using WCF.Common;
    using Contracts.DataContracts;
    using Contracts.MessageContracts;
    using Contracts.ServiceContracts;
    using DataClasses;
    using DataClasses.Dispo;
    using DataClasses.Global;
    using DataClasses.Security;
    using WCF.Common.Properties;
    using Unity;
    using Unity.Lifetime;

    /// <summary>
    /// PerCall gives each request a fresh instance, so no field state survives between calls.
    /// Required ASP.NET compatibility means the hosting configuration must enable compatibility
    /// mode, or the service cannot be activated.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
    [VerifyDatabaseIdentifier]
    public class ResourceContainerAttachmentService : AttachmentService<ts_DataResourceContainer, ts_DataResourceContainerAttachment, ts_DataResourceContainerAttachment_C>, IResourceContainerAttachmentService {
        /// <summary>
        /// Both dependencies go straight to the base; at run time the factory's Unity container
        /// resolves them.
        /// </summary>
        public ResourceContainerAttachmentService(ISettingsService settingsService, ILog log)
            : base(settingsService, log) {
        }

        #region AttachmentService

        /// <summary>
        /// Builds a new link object from the data cache and binds it to the given attachment and to
        /// the parent's ResourceContainerId. Note is set to null, so a newly added link never
        /// carries a note until UpdateResourceContainerAttachment writes one.
        /// </summary>
        protected override ts_DataResourceContainerAttachment CreateNewAttachmentLink(ts_DataResourceContainer attachmentParent, int attachmentId, int? attachmentOwnerId) {
            var result = ts_evt.DataCache.GetDataNew<ts_DataResourceContainerAttachment_C, ts_DataResourceContainerAttachment>();
            result.AttachmentId = attachmentId;
            result.Note = null;
            result.ResourceContainerId = attachmentParent.ResourceContainerId;
            return result;
        }

        /// <summary>
        /// Loads the link's parent container through the active connection; FirstOrDefault yields
        /// null when no container matches the id.
        /// </summary>
        protected override ts_DataResourceContainer GetAttachmentParent(ts_DataResourceContainerAttachment attachmentLink) {
            return new ts_DataResourceContainer_C(ts_evt.aktConnection, attachmentLink.ResourceContainerId).FirstOrDefault();
        }

        /// <summary>
        /// The link stores the attachment id directly, so no lookup is needed to reach the
        /// attachment record.
        /// </summary>
        protected override int GetAttachmentId(ts_DataResourceContainerAttachment attachmentLink) {
            return attachmentLink.AttachmentId;
        }

        /// <summary>
        /// Reading needs only a group for the container's OwnerGroupId in the DispoObject area; a
        /// null result from GetUserGroup means no access and gives "Permission denied". No write
        /// right is checked here.
        /// </summary>
        protected override OperationResult CanReadAttachmentLinks(ts_DataResourceContainer attachmentParent, ts_DataUser user) {
            if (user.GetUserGroup(attachmentParent.OwnerGroupId, ts_DataPermission.ts_PermissionArea.DispoObject) != null) {
                return OperationResult.Succeeded();
            }
            return OperationResult.Failed("Permission denied");
        }

        /// <summary>
        /// Writing needs the same group plus HasWriteRight. For example, a user in the owner group
        /// without write right can list and download attachments but gets "Permission denied" on
        /// add, update or delete.
        /// </summary>
        protected override OperationResult CanWriteAttachmentLinks(ts_DataResourceContainer attachmentParent, ts_DataUser user, int? newAttachmentLinkOwnerId) {
            var permission = user.GetUserGroup(attachmentParent.OwnerGroupId, ts_DataPermission.ts_PermissionArea.DispoObject);

            if (permission != null && permission.HasWriteRight) {
                return OperationResult.Succeeded();
            }

            return OperationResult.Failed("Permission denied");
        }

        /// <summary>
        /// Same single-container lookup as the link-based overload, keyed by id; returns null when
        /// no container matches.
        /// </summary>
        protected override ts_DataResourceContainer GetAttachmentParent(int attachmentParentId) {
            return new ts_DataResourceContainer_C(ts_evt.aktConnection, attachmentParentId).FirstOrDefault();
        }

        /// <summary>
        /// The collection object itself is returned as the enumerable, so all requested ids are
        /// loaded through one constructor call.
        /// </summary>
        protected override IEnumerable<ts_DataResourceContainer> GetAttachmentParents(int[] attachmentParentIds) {
            return new ts_DataResourceContainer_C(ts_evt.aktConnection, attachmentParentIds);
        }

        /// <summary>
        /// Loads every link of one parent container through the active connection.
        /// </summary>
        protected override IEnumerable<ts_DataResourceContainerAttachment> GetAttachmentLinks(ts_DataResourceContainer attachmentParent, ts_DataUser user) {
            return new ts_DataResourceContainerAttachment_C(ts_evt.aktConnection, attachmentParent);
        }

        /// <summary>
        /// Category name handed to the base for this attachment kind; every operation of this
        /// service passes through it.
        /// </summary>
        protected override string AttachmentStorageCategory => "ResourceContainer";

        /// <summary>
        /// ToList enumerates the parents once here, so a lazy sequence from the caller is not
        /// evaluated again by the collection.
        /// </summary>
        protected override IEnumerable<ts_DataResourceContainerAttachment> GetAttachmentLinks(IEnumerable<ts_DataResourceContainer> attachmentParents, ts_DataUser user) {
            return new ts_DataResourceContainerAttachment_C(ts_evt.aktConnection, attachmentParents.ToList());
        }

        #endregion

        #region CallBacks

        /// <summary>
        /// Initialize runs before anything else in each operation; an authentication failure
        /// returns "Unknown User." before any data is read.
        /// </summary>
        public GetResourceContainerAttachmentResponse GetResourceContainerAttachment(GetResourceContainerAttachmentRequest request) {
            Jalbenov4Utilities.Initialize();

            var user = GetAuthenticatedUser();

            if (!user.Success) {
                return new GetResourceContainerAttachmentResponse { Success = false, Message = "Unknown User." };
            }

            // The request id is the link id (ResourceContainerAttachmentId), not the attachment
            // id; the helper returns the link together with its attachment.
            var getAttachmentResult = GetAttachmentAndAttachmentLink(request.ResourceContainerAttachmentId, user.ReturnValue);

            if (!getAttachmentResult.Success) {
                return new GetResourceContainerAttachmentResponse { Success = false, Message = getAttachmentResult.Message };
            }

            return new GetResourceContainerAttachmentResponse { ResourceContainerAttachment = GetResourceContainerAttachment(getAttachmentResult.ReturnValue), Success = true };
        }

        public GetResourceContainerAttachmentsResponse GetResourceContainerAttachments(GetResourceContainerAttachmentsRequest request) {
            Jalbenov4Utilities.Initialize();

            var user = GetAuthenticatedUser();

            if (!user.Success) {
                return new GetResourceContainerAttachmentsResponse { Success = false, Message = "Unknown User." };
            }


            // A single container id is passed; the helper returns one link-and-attachment pair per
            // attachment of that container.
            var getAttachmentsResult = GetParentsAttachmentsAndAttachmentLinks(request.ResourceContainerId, user.ReturnValue);

            if (!getAttachmentsResult.Success) {
                return new GetResourceContainerAttachmentsResponse { Success = false, Message = getAttachmentsResult.Message };
            }

            // The method group resolves to the tuple overload of GetResourceContainerAttachment,
            // so each pair maps to one contract object.
            return new GetResourceContainerAttachmentsResponse { ResourceContainerAttachments = getAttachmentsResult.ReturnValue.Select(GetResourceContainerAttachment).ToArray(), Success = true };
        }

        public GetResourceContainerAttachmentDataResponse GetResourceContainerAttachmentData(GetResourceContainerAttachmentDataRequest request) {
            Jalbenov4Utilities.Initialize();

            var user = GetAuthenticatedUser();

            if (!user.Success) {
                // Failure responses still carry an empty MemoryStream, so callers always receive a
                // non-null stream body.
                return new GetResourceContainerAttachmentDataResponse { Success = false, Message = "Unknown User.", Stream = new MemoryStream() };
            }

            // RangeFrom and RangeTo are forwarded unchanged, so the byte range a client asks for
            // is decided by the base helper.
            var getAttachmentDataResult = GetAttachmentData(request.ResourceContainerAttachmentId, user.ReturnValue, request.RangeFrom, request.RangeTo);

            if (!getAttachmentDataResult.Success) {
                return new GetResourceContainerAttachmentDataResponse { Success = false, Message = getAttachmentDataResult.Message, Stream = new MemoryStream() };
            }

            return new GetResourceContainerAttachmentDataResponse { Success = true, Stream = getAttachmentDataResult.ReturnValue };
        }

        public AddResourceContainerAttachmentResponse AddResourceContainerAttachment(AddResourceContainerAttachmentRequest request) {
            Jalbenov4Utilities.Initialize();

            var user = GetAuthenticatedUser();

            if (!user.Success) {
                return new AddResourceContainerAttachmentResponse { Success = false, Message = "Unknown User." };
            }

            var addAttachmentResult = AddAttachmentAndAttachmentLink(request.ResourceContainerId, user.ReturnValue, request.FileName, request.Stream);

            if (!addAttachmentResult.Success) {
                // Unlike the other operations, the helper's message is replaced by a fixed
                // "AddAttachment Failed", so the caller cannot tell a permission failure from a
                // storage failure.
                return new AddResourceContainerAttachmentResponse { Success = false, Message = "AddAttachment Failed" };
            }

            return new AddResourceContainerAttachmentResponse { Success = true, ResourceContainerAttachment = GetResourceContainerAttachment(addAttachmentResult.ReturnValue) };
        }

        public DeleteResourceContainerAttachmentResponse DeleteResourceContainerAttachment(DeleteResourceContainerAttachmentRequest request) {
            Jalbenov4Utilities.Initialize();

            var user = GetAuthenticatedUser();

            if (!user.Success) {
                return new DeleteResourceContainerAttachmentResponse { Success = false, Message = "Unknown User." };
            }

            var result = DeleteAttachmentAndAttachmentLink(request.ResourceContainerAttachmentId, user.ReturnValue);

            if (!result.Success) {
                return new DeleteResourceContainerAttachmentResponse { Success = false, Message = result.Message };
            }

            return new DeleteResourceContainerAttachmentResponse { Success = true };
        }

        public DeleteResourceContainerAttachmentsResponse DeleteResourceContainerAttachments(DeleteResourceContainerAttachmentsRequest request) {
            Jalbenov4Utilities.Initialize();

            var user = GetAuthenticatedUser();

            if (!user.Success) {
                return new DeleteResourceContainerAttachmentsResponse { Success = false, Message = "Unknown User." };
            }

            var result = DeleteAllAttachments(request.ResourceContainerId, user.ReturnValue);

            if (!result.Success) {
                return new DeleteResourceContainerAttachmentsResponse { Success = false, Message = result.Message };
            }

            return new DeleteResourceContainerAttachmentsResponse { Success = true };
        }

        public UpdateResourceContainerAttachmentResponse UpdateResourceContainerAttachment(UpdateResourceContainerAttachmentRequest request) {
            Jalbenov4Utilities.Initialize();

            var user = GetAuthenticatedUser();

            if (!user.Success) {
                return new UpdateResourceContainerAttachmentResponse { Success = false, Message = "Unknown User." };
            }

            // The delegate receives the loaded attachment and link and copies the request values
            // onto them: the name goes to the attachment record, while note, sort order and
            // ResourceObjectContainerId go to the link. The response is built from the pair the
            // helper returns.
            var updateAttachmentResult = UpdateAttachmentAndAttachmentLink(request.ResourceContainerAttachment.ResourceContainerAttachmentId, user.ReturnValue, (attachment, attachmentLink) => {
                attachment.AttachmentName = request.ResourceContainerAttachment.Name;
                attachmentLink.Note = request.ResourceContainerAttachment.Note;
                attachmentLink.Sort = request.ResourceContainerAttachment.Sort;
                attachmentLink.ResourceObjectContainerId = request.ResourceContainerAttachment.ResourceObjectContainerId;
            });

            if (!updateAttachmentResult.Success) {
                return new UpdateResourceContainerAttachmentResponse { Success = false, Message = updateAttachmentResult.Message };
            }

            return new UpdateResourceContainerAttachmentResponse { Success = true, ResourceContainerAttachment = GetResourceContainerAttachment(updateAttachmentResult.ReturnValue) };
        }

        public UpdateResourceContainerAttachmentDataResponse UpdateResourceContainerAttachmentData(UpdateResourceContainerAttachmentDataRequest request) {
            Jalbenov4Utilities.Initialize();

            var user = GetAuthenticatedUser();

            if (!user.Success) {
                return new UpdateResourceContainerAttachmentDataResponse { Success = false, Message = "Unknown User." };
            }

            // Replaces the stored file content and file name of the attachment behind the given
            // link, then returns the updated pair for the response.
            var updateAttachmentDataResult = UpdateAttachmentData(request.ResourceContainerAttachmentId, user.ReturnValue, request.FileName, request.Stream);

            if (!updateAttachmentDataResult.Success) {
                return new UpdateResourceContainerAttachmentDataResponse { Success = false, Message = updateAttachmentDataResult.Message };
            }

            return new UpdateResourceContainerAttachmentDataResponse { Success = true, ResourceContainerAttachment = GetResourceContainerAttachment(updateAttachmentDataResult.ReturnValue) };
        }

        public HasResourceContainerAttachmentsResponse HasResourceContainerAttachments(HasResourceContainerAttachmentsRequest request) {
            Jalbenov4Utilities.Initialize();

            var user = GetAuthenticatedUser();

            if (!user.Success) {
                return new HasResourceContainerAttachmentsResponse { Success = false, Message = "Unknown User." };
            }

            // Only the container id is passed; the authenticated user is used in this operation
            // solely to reject unknown callers.
            var hasAttachmentsResult = AttachmentParentHasAttachments(request.ResourceContainerId);

            if (!hasAttachmentsResult.Success) {
                return new HasResourceContainerAttachmentsResponse { Success = false, Message = hasAttachmentsResult.Message };
            }

            // HasAttachments is set only on success; on failure the response keeps the contract's
            // default value.
            return new HasResourceContainerAttachmentsResponse { Success = true, HasAttachments = hasAttachmentsResult.ReturnValue };
        }
        #endregion

        /// <summary>
        /// Tuple overload, so the method can serve as a method group in Select over the pairs the
        /// base helpers return.
        /// </summary>
        private static ResourceContainerAttachment GetResourceContainerAttachment((ts_DataResourceContainerAttachment resourceContainerAttachment, ts_DataAttachment attachment) tuple) {
            return GetResourceContainerAttachment(tuple.resourceContainerAttachment, tuple.attachment);
        }

        /// <summary>
        /// Merges the link and attachment into one contract. CreatedOn takes the earlier of the two
        /// creation times and LastModifiedOn the later of the two modification times: if the
        /// attachment was created at t1 and the link at t2 with t1 &lt; t2, CreatedOn is t1, and a
        /// later edit to either record moves LastModifiedOn forward. Name, file length and original
        /// file name come from the attachment; note, sort and ids come from the link.
        /// </summary>
        private static ResourceContainerAttachment GetResourceContainerAttachment(ts_DataResourceContainerAttachment resourceContainerAttachment, ts_DataAttachment attachment) {
            return new ResourceContainerAttachment {
                ResourceContainerId = resourceContainerAttachment.ResourceContainerId,
                Name = attachment.AttachmentName,
                ResourceContainerAttachmentId = resourceContainerAttachment.ResourceContainerAttachmentId,
                CreatedOn = ts_DateTime.Min(attachment.CreateAt, resourceContainerAttachment.CreateAt),
                LastModifiedOn = ts_DateTime.Max(attachment.LastModified, resourceContainerAttachment.LastModified),
                FileLength = attachment.FileLength,
                Note = resourceContainerAttachment.Note,
                OriginalFileName = attachment.OriginalFileName,
                Sort = resourceContainerAttachment.Sort,
                ResourceObjectContainerId = resourceContainerAttachment.ResourceObjectContainerId,
            };
        }

        /// <summary>
        /// WCF calls a public static Configure(ServiceConfiguration) method on the service class
        /// while the host starts; here it sets up HTTP endpoints for the contract from the default
        /// settings.
        /// </summary>
        public static void Configure(ServiceConfiguration config) {
            Configuration.ConfigureServiceForHttp<IResourceContainerAttachmentService>(config, Settings.Default);
        }

        /// <summary>
        /// Get Thumbnail of attachment data.
        /// </summary>
        public GetResourceAttachmentDataResponse GetResourceContainerAttachmentThumbnailData(GetResourceContainerThumbnailDataRequest request) {
            // Same initialize-then-authenticate order as the other operations; the response type
            // is the shared GetResourceAttachmentDataResponse, not a container-specific one.
            Jalbenov4Utilities.Initialize();

            var user = GetAuthenticatedUser();

            if (!user.Success) {
                return new GetResourceAttachmentDataResponse { Success = false, Message = "Unknown User.", Stream = new MemoryStream() };
            }

            // Size and Portrait are forwarded unchanged to the thumbnail helper; as with data
            // downloads, a failure returns an empty stream together with the helper's message.
            var getThumbnailResult = GetAttachmentThumbnail(request.ResourceContainerAttachmentId, user.ReturnValue, request.Size, request.Portrait);

            if (!getThumbnailResult.Success) {
                return new GetResourceAttachmentDataResponse { Success = false, Message = getThumbnailResult.Message, Stream = new MemoryStream() };
            }

            return new GetResourceAttachmentDataResponse { Success = true, Stream = getThumbnailResult.ReturnValue };
        }
    }

    /// <summary>
    /// Host factory that builds the Unity container used to create service instances, with JWT
    /// authorization handled by the base factory.
    /// </summary>
    public class ResourceContainerAttachmentServiceFactory : JwtAuthorizationManagerUnityServiceHostFactory {
        protected override void ConfigureContainer(IUnityContainer container) {
            // Runs the same initialization as each operation before any type is registered.
            Jalbenov4Utilities.Initialize();

            // The logging extension is added before the registrations, ahead of any resolution of
            // the service.
            container.AddNewExtension<Framework.Logging.Unity.LogExtension>();
            container.RegisterType<ISettingsService, SettingsService>();
            // Maps the contract to this class, so each PerCall instance is resolved with an
            // ISettingsService and an ILog injected into its constructor.
            container.RegisterType<IResourceContainerAttachmentService, ResourceContainerAttachmentService>();
        }
    }
}
