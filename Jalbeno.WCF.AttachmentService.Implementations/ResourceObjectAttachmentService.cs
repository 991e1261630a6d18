/*
 * Serves attachment operations for resource objects over WCF, plugging resource-object types into
 * the generic AttachmentService base. The protected overrides are the base class's hooks: they
 * load parent resource objects and their link rows, create new link rows, check read and write
 * permission through the parent's Resource owner, and name the storage category. Each public
 * operation follows the same sequence: initialize utilities, authenticate the caller, delegate to
 * a base helper, then map the returned link and attachment pair into a ResourceObjectAttachment
 * contract. Failures are returned as responses with Success false and a message, not as faults.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using Common.Logging;
using Jalbeno.DataClasses.Dispo;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Security;
using Jalbeno.Framework;
using Jalbeno.Framework.Annotations;
using Jalbeno.Framework.Guard;
using Jalbeno.Framework.Tools;
using Jalbeno.WCF.AttachmentService.Contracts.DataContracts;
using Jalbeno.WCF.AttachmentService.Contracts.MessageContracts;
using Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts;
using Jalbeno.WCF.Common;

namespace Jalbeno.WCF.AttachmentService.Implementations
{
    /// <summary>
    /// PerCall gives each request a fresh instance, so nothing is kept on the object between calls,
    /// and Required means the host must run with ASP.NET compatibility enabled.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
    [VerifyDatabaseIdentifier]
    public class ResourceObjectAttachmentService : AttachmentService<ts_DataResourceObject, ts_DataResourceObjectAttachment, ts_DataResourceObjectAttachment_C>,
                         IResourceObjectAttachmentService
    {

        /// <summary>
        /// Both dependencies go straight to the base class; the companion factory registers this
        /// type with Unity, which supplies them.
        /// </summary>
        public ResourceObjectAttachmentService([NotNull] Core.Settings.ISettingsService settingsService,
                                              [NotNull] ILog log) : base(settingsService, log)
        {
        }

        /// <summary>
        /// Builds a new link row from the data cache and ties the attachment id to the parent's
        /// ResourceObjectId; Note is cleared explicitly, and Sort is left as the new row has it.
        /// </summary>
        protected override ts_DataResourceObjectAttachment CreateNewAttachmentLink(ts_DataResourceObject attachmentParent, 
                                                       int attachmentId, int? attachmentOwnerId)
        {
            var attachmentLink = ts_evt.DataCache.GetDataNew<ts_DataResourceObjectAttachment_C, ts_DataResourceObjectAttachment>();
            attachmentLink.AttachmentId = attachmentId;
            attachmentLink.Note = null;
            attachmentLink.ResourceObjectId = attachmentParent.ResourceObjectId;
            return attachmentLink;
        }

        protected override ts_DataResourceObject GetAttachmentParent([NotNull] ts_DataResourceObjectAttachment attachmentLink)
        {
            // Loads the parent named by the link's ResourceObjectId; FirstOrDefault yields null
            // when no row matches.
            return new ts_DataResourceObject_C(ts_evt.aktConnection, attachmentLink.ResourceObjectId).FirstOrDefault();
        }

        protected override int GetAttachmentId([NotNull] ts_DataResourceObjectAttachment attachmentLink)
        {
            return attachmentLink.AttachmentId;
        }

        /// <summary>
        /// Read access needs only some user group for the Resource's owner in the Attachments area,
        /// with no write right required; a parent whose Resource is null is always denied.
        /// </summary>
        protected override OperationResult CanReadAttachmentLinks(ts_DataResourceObject attachmentParent, ts_DataUser user)
        {
            var resource = attachmentParent.Resource;

            if (resource != null && user.GetUserGroup(resource.OwnerId, ts_DataPermission.ts_PermissionArea.Attachments) != null)
            {
                return OperationResult.Succeeded();
            }

            return OperationResult.Failed("Permission denied");
        }

        /// <summary>
        /// Write access requires both a user group for the Resource's owner in the Attachments area
        /// and HasWriteRight on that group; a missing Resource, a missing group or a group without
        /// write right all end in "Permission denied".
        /// </summary>
        protected override OperationResult CanWriteAttachmentLinks([NotNull] ts_DataResourceObject attachmentParent, ts_DataUser user, int? newAttachmentLinkOwnerId)
        {
            var resource = attachmentParent.Resource;
            if (resource != null)
            {
                var permission = user.GetUserGroup(resource.OwnerId, ts_DataPermission.ts_PermissionArea.Attachments);
                if (permission != null && permission.HasWriteRight)
                {
                    return OperationResult.Succeeded();
                }
            }

            return OperationResult.Failed("Permission denied");
        }

        protected override ts_DataResourceObject GetAttachmentParent(int attachmentParentId)
        {
            // Same lookup as the link-based overload, but by parent id; returns null when the id
            // matches no resource object.
            return new ts_DataResourceObject_C(ts_evt.aktConnection, attachmentParentId)
                              .FirstOrDefault();
        }

        protected override IEnumerable<ts_DataResourceObject> GetAttachmentParents(int[] attachmentParentIds)
        {
            // Loads many parents in one call through the data cache by primary key, for the
            // multi-parent operations.
            return ts_evt.DataCache.GetDataByPrimaryKeys< ts_DataResourceObject_C, ts_DataResourceObject>(attachmentParentIds);
        }

        protected override IEnumerable<ts_DataResourceObjectAttachment> GetAttachmentLinks(ts_DataResourceObject attachmentParent, ts_DataUser user)
        {
            // Returns every link row of one parent through the collection's constructor.
            return new ts_DataResourceObjectAttachment_C(ts_evt.aktConnection, attachmentParent);
        }

        /// <summary>
        /// Category name the base class reads for this service's attachment storage.
        /// </summary>
        protected override string AttachmentStorageCategory => "ResourceObjectAttachments";

        protected override IEnumerable<ts_DataResourceObjectAttachment> GetAttachmentLinks(IEnumerable<ts_DataResourceObject> attachmentParents, ts_DataUser user)
        {
            // ToList enumerates the parents once, into a list, before the collection constructor
            // loads their links.
            return new ts_DataResourceObjectAttachment_C(ts_evt.aktConnection, attachmentParents.ToList());
        }

        /// <summary>
        /// Returns one link with its attachment, looked up by ResourceObjectAttachmentId; an
        /// unknown caller gets "Unknown User.", and any other failure passes on the base helper's
        /// message.
        /// </summary>
        public GetResourceObjectAttachmentResponse GetResourceObjectAttachment([NotNull] GetResourceObjectAttachmentRequest request)
        {
            // Every public operation calls this first, before authentication or any data access.
            Jalbenov4Utilities.Initialize();

            var authenticationResult = GetAuthenticatedUser();
            if (!authenticationResult.Success)
            {
                return new GetResourceObjectAttachmentResponse() { Success = false, Message = "Unknown User." };
            }

            var resourceObjectAttachmentResult =
                GetAttachmentAndAttachmentLink(request.ResourceObjectAttachmentId, authenticationResult.ReturnValue);
            if (!resourceObjectAttachmentResult.Success)
            {
                return new GetResourceObjectAttachmentResponse() { Success = false, Message = resourceObjectAttachmentResult.Message };
            }

            // ReturnValue is a (link, attachment) tuple, so the tuple overload of
            // GetResourceObjectAttachment builds the contract object.
            return new GetResourceObjectAttachmentResponse()
            {
                ResourceObjectAttachment = GetResourceObjectAttachment(resourceObjectAttachmentResult.ReturnValue),
                Success = true
            };
        }

        /// <summary>
        /// Returns all attachments of a single resource object; the success path converts each
        /// tuple into a contract object and collects them into an array.
        /// </summary>
        public GetResourceObjectAttachmentsResponse GetResourceObjectAttachments([NotNull] GetResourceObjectAttachmentsRequest request)
        {
            Jalbenov4Utilities.Initialize();

            var authenticationResult = GetAuthenticatedUser();
            if (!authenticationResult.Success)
            {
                return new GetResourceObjectAttachmentsResponse() { Success = false, Message = "Unknown User." };
            }

            var resourceObjectAttachmentsResult =
                GetParentsAttachmentsAndAttachmentLinks(request.ResourceObjectId, authenticationResult.ReturnValue);
            if (!resourceObjectAttachmentsResult.Success)
            {
                return new GetResourceObjectAttachmentsResponse() { Success = false, Message = resourceObjectAttachmentsResult.Message };
            }

            return new GetResourceObjectAttachmentsResponse()
            {
                ResourceObjectAttachments = 
                    resourceObjectAttachmentsResult.ReturnValue.Select(GetResourceObjectAttachment).ToArray(),
                Success = true
            };

        }

        /// <summary>
        /// Same as GetResourceObjectAttachments but for several resource object ids at once,
        /// through the base helper's array overload.
        /// </summary>
        public GetResourceObjectsAttachmentsResponse GetResourceObjectsAttachments([NotNull] GetResourceObjectsAttachmentsRequest request)
        {
            Jalbenov4Utilities.Initialize();

            var authenticationResult = GetAuthenticatedUser();
            if (!authenticationResult.Success)
            {
                return new GetResourceObjectsAttachmentsResponse() { Success = false, Message = "Unknown User." };
            }

            var resourceObjectAttachmentsResult =
                GetParentsAttachmentsAndAttachmentLinks(request.ResourceObjectIds, authenticationResult.ReturnValue, null);
            if (!resourceObjectAttachmentsResult.Success)
            {
                return new GetResourceObjectsAttachmentsResponse() { Success = false, Message = resourceObjectAttachmentsResult.Message };
            }

            return new GetResourceObjectsAttachmentsResponse()
            {
                ResourceObjectAttachments =
                    resourceObjectAttachmentsResult.ReturnValue.Select(GetResourceObjectAttachment).ToArray(),
                Success = true
            };
        }

        /// <summary>
        /// Returns the stored bytes of one attachment as a stream, optionally limited to the
        /// RangeFrom..RangeTo range the request carries.
        /// </summary>
        public GetResourceObjectAttachmentDataResponse GetResourceObjectAttachmentData([NotNull] GetResourceObjectAttachmentDataRequest request)
        {
            Jalbenov4Utilities.Initialize();

            var authenticationResult = GetAuthenticatedUser();
            if (!authenticationResult.Success)
            {
                // Failure responses still carry an empty MemoryStream, so the response never has a
                // null Stream.
                return new GetResourceObjectAttachmentDataResponse()
                { Success = false, Message = "Unknown User.", Stream = new MemoryStream() };
            }

            var attachmentDataResult = GetAttachmentData(request.ResourceObjectAttachmentId, authenticationResult.ReturnValue,
                                                         request.RangeFrom, request.RangeTo);

            if (!attachmentDataResult.Success)
            {
                return new GetResourceObjectAttachmentDataResponse()
                { Success = false, Message = attachmentDataResult.Message, Stream = new MemoryStream() };
            }

            // The stream from the base helper goes into the response as is; nothing is read from
            // it here.
            return new GetResourceObjectAttachmentDataResponse()
            {
                Success = true,
                Stream = attachmentDataResult.ReturnValue
            };
        }

        /// <summary>
        /// Stores the uploaded stream as a new attachment under FileName and links it to the
        /// resource object, which goes through CreateNewAttachmentLink and CanWriteAttachmentLinks.
        /// </summary>
        public AddResourceObjectAttachmentResponse AddResourceObjectAttachment([NotNull] AddResourceObjectAttachmentRequest request)
        {
            Jalbenov4Utilities.Initialize();

            var authenticationResult = GetAuthenticatedUser();
            if (!authenticationResult.Success)
            {
                return new AddResourceObjectAttachmentResponse() { Success = false, Message = "Unknown User." };
            }

            var attachmentAndAttachmentLinkResult =
                AddAttachmentAndAttachmentLink(request.ResourceObjectId, authenticationResult.ReturnValue, request.FileName,
                                               request.Stream);
            if (!attachmentAndAttachmentLinkResult.Success)
            {
                // Every failure here yields the fixed message "AddAttachment Failed"; the base
                // result's own message is not passed on.
                return new AddResourceObjectAttachmentResponse() { Success = false, Message = "AddAttachment Failed" };
            }

            return new AddResourceObjectAttachmentResponse
            {
                Success = true,
                ResourceObjectAttachment = GetResourceObjectAttachment(attachmentAndAttachmentLinkResult.ReturnValue)
            };
        }

        /// <summary>
        /// Deletes one link and its attachment, by link id.
        /// </summary>
        public DeleteResourceObjectAttachmentResponse DeleteResourceObjectAttachment([NotNull] DeleteResourceObjectAttachmentRequest request)
        {
            Jalbenov4Utilities.Initialize();

            var authenticationResult = GetAuthenticatedUser();
            if (!authenticationResult.Success)
            {
                return new DeleteResourceObjectAttachmentResponse() { Success = false, Message = "Unknown User." };
            }

            var deleteAttachmentResult =
                DeleteAttachmentAndAttachmentLink(request.ResourceObjectAttachmentId, authenticationResult.ReturnValue);
            if (!deleteAttachmentResult.Success)
            {
                return new DeleteResourceObjectAttachmentResponse() { Success = false, Message = deleteAttachmentResult.Message };
            }

            return new DeleteResourceObjectAttachmentResponse() { Success = true };
        }

        public DeleteResourceObjectAttachmentsResponse DeleteResourceObjectAttachments([NotNull] DeleteResourceObjectAttachmentsRequest request)
        {
            Jalbenov4Utilities.Initialize();

            var authenticationResult = GetAuthenticatedUser();
            if (!authenticationResult.Success)
            {
                return new DeleteResourceObjectAttachmentsResponse() { Success = false, Message = "Unknown User." };
            }

            // Removes all attachments of the resource object named in the request.
            var deleteAttachmentsResult = 
                DeleteAllAttachments(request.ResourceObjectId, authenticationResult.ReturnValue);
            if (!deleteAttachmentsResult.Success)
            {
                return new DeleteResourceObjectAttachmentsResponse() { Success = false, Message = deleteAttachmentsResult.Message };
            }

            return new DeleteResourceObjectAttachmentsResponse() { Success = true };
        }

        public UpdateResourceObjectAttachmentResponse UpdateResourceObjectAttachment([NotNull] UpdateResourceObjectAttachmentRequest request)
        {
            Jalbenov4Utilities.Initialize();

            var authenticationResult = GetAuthenticatedUser();
            if (!authenticationResult.Success)
            {
                return new UpdateResourceObjectAttachmentResponse() { Success = false, Message = "Unknown User." };
            }
            // The callback receives the loaded attachment and link: the display name is written to
            // the attachment, while Note and Sort are written to the link row.
            var resourceObjectAttachmentResult = UpdateAttachmentAndAttachmentLink(request.ResourceObjectAttachment.ResourceObjectAttachmentId,
                authenticationResult.ReturnValue, (attachment, attachmentLink) =>
            {
                attachment.AttachmentName = request.ResourceObjectAttachment.Name;
                attachmentLink.Note = request.ResourceObjectAttachment.Note;
                attachmentLink.Sort = request.ResourceObjectAttachment.Sort;
            });

            if (!resourceObjectAttachmentResult.Success)
            {
                return new UpdateResourceObjectAttachmentResponse() { Success = false, Message = resourceObjectAttachmentResult.Message };
            }

            return new UpdateResourceObjectAttachmentResponse()
            {
                Success = true,
                ResourceObjectAttachment = GetResourceObjectAttachment(resourceObjectAttachmentResult.ReturnValue)
            };
        }

        /// <summary>
        /// Replaces the stored content of an existing attachment with the new stream and file name,
        /// then returns the updated metadata.
        /// </summary>
        public UpdateResourceObjectAttachmentDataResponse UpdateResourceObjectAttachmentData([NotNull] UpdateResourceObjectAttachmentDataRequest request)
        {
            Jalbenov4Utilities.Initialize();

            var authenticationResult = GetAuthenticatedUser();
            if (!authenticationResult.Success)
            {
                return new UpdateResourceObjectAttachmentDataResponse() { Success = false, Message = "Unknown User." };
            }

            var updateAttachmentResult = UpdateAttachmentData(request.ResourceObjectAttachmentId,
                                                authenticationResult.ReturnValue, request.FileName, request.Stream);
            if (!updateAttachmentResult.Success)
            {
                return new UpdateResourceObjectAttachmentDataResponse() { Success = false, Message = updateAttachmentResult.Message };
            }

            return new UpdateResourceObjectAttachmentDataResponse()
            {
                Success = true,
                ResourceObjectAttachment = GetResourceObjectAttachment(updateAttachmentResult.ReturnValue)
            };
        }

        /// <summary>
        /// The caller must authenticate, but the check itself receives only the resource object id
        /// and no user.
        /// </summary>
        public HasResourceObjectAttachmentsResponse HasResourceObjectAttachments(HasResourceObjectAttachmentsRequest request)
        {
            Jalbenov4Utilities.Initialize();

            var authenticationResult = GetAuthenticatedUser();
            if (!authenticationResult.Success)
            {
                return new HasResourceObjectAttachmentsResponse() { Success = false, Message = "Unknown User." };
            }

            var hasAttachmentsResult = AttachmentParentHasAttachments(request.ResourceObjectId);
            if (!hasAttachmentsResult.Success)
            {
                return new HasResourceObjectAttachmentsResponse()
                {
                    Success = false,
                    Message = hasAttachmentsResult.Message
                };
            }

            return new HasResourceObjectAttachmentsResponse()
            {
                Success = true,
                HasAttachments = hasAttachmentsResult.ReturnValue
            };

        }
        /// <summary>
        /// Unpacks the (link, attachment) tuple so Select can use this overload as a method group.
        /// </summary>
        private static ResourceObjectAttachment GetResourceObjectAttachment(
            (ts_DataResourceObjectAttachment resourceObjectAttachment, ts_DataAttachment Attachment) tuple)
        {
            return GetResourceObjectAttachment(tuple.resourceObjectAttachment, tuple.Attachment);
        }

        /// <summary>
        /// Merges both rows into one contract object: ids, Note and Sort come from the link, while
        /// name, length and original file name come from the attachment. For example, an attachment
        /// created at 09:00 and linked at 09:05 reports CreatedOn 09:00, and if the attachment was
        /// last changed at 10:00 and the link at 11:00, LastModifiedOn is 11:00.
        /// </summary>
        private static ResourceObjectAttachment GetResourceObjectAttachment(
            [NotNull] ts_DataResourceObjectAttachment resourceObjectAttachment, [NotNull] ts_DataAttachment attachment)
        {
            return new ResourceObjectAttachment()
            {
                ResourceObjectId = resourceObjectAttachment.ResourceObjectId,
                Name = attachment.AttachmentName,
                ResourceObjectAttachmentId = resourceObjectAttachment.ResourceObjectAttachmentId,
                CreatedOn = ts_DateTime.Min(attachment.CreateAt, resourceObjectAttachment.CreateAt),
                LastModifiedOn = ts_DateTime.Max(attachment.LastModified, resourceObjectAttachment.LastModified),
                FileLength = attachment.FileLength,
                Note = resourceObjectAttachment.Note,
                OriginalFileName = attachment.OriginalFileName,
                Sort = resourceObjectAttachment.Sort
            };
        }

        /// <summary>
        /// WCF calls a public static Configure(ServiceConfiguration) on the service class when it
        /// sets up the host; this one applies the shared HTTP setup for the service contract using
        /// the default settings.
        /// </summary>
        public static void Configure(ServiceConfiguration config)
        {
            Configuration.ConfigureServiceForHttp<IResourceObjectAttachmentService>(config, Common.Properties.Settings.Default);
        }


    }
}
