/*
 * Serves resource attachments over WCF by plugging resource records into a generic attachment base
 * class. The protected overrides tell the base class how to find resource parents, load and create
 * link rows, and grant read or write access from the caller's user group for the resource owner in
 * the Certificate permission area. Each public operation follows the same path: initialize
 * utilities, authenticate the caller, delegate to a base-class routine, and wrap its
 * OperationResult in a response message. Successful results are turned into ResourceAttachment
 * contracts by merging each link row with its attachment row.
 */
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Description;
using Common.Logging;
using Jalbeno.Core;
using Jalbeno.Core.Settings;
using Jalbeno.DataClasses;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.ResourceData;
using Jalbeno.DataClasses.Security;
using Jalbeno.Framework;
using Jalbeno.Framework.Annotations;
using Jalbeno.Framework.Tools;
using Jalbeno.WCF.AttachmentService.Contracts.DataContracts;
using Jalbeno.WCF.AttachmentService.Contracts.MessageContracts;
using Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts;
using Jalbeno.WCF.Common;
using Dispo = Jalbeno.DataClasses.Dispo;

namespace Jalbeno.WCF.AttachmentService.Implementations
{
    /// <summary>
    /// WCF Service Attachment for Resource
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
    [VerifyDatabaseIdentifier]
    public class ResourceAttachmentService : AttachmentService<Dispo.ts_DataResource, ts_DataResourceAttachment, ts_DataResourceAttachment_C>,
        IResourceAttachmentService
    {
        /// <summary>
        /// Both dependencies go straight to the base class; in this program they come from the
        /// Unity registrations in ResourceAttachmentServiceFactory.
        /// </summary>
        public ResourceAttachmentService(ISettingsService settingsService, ILog log)
            : base(settingsService, log)
        {
        }


        /// <summary>
        /// Builds a new link row through the data cache's new-record factory and sets only the
        /// attachment id, the resource id and an empty note.
        /// </summary>
        protected override ts_DataResourceAttachment CreateNewAttachmentLink(Dispo.ts_DataResource attachmentParent, int attachmentId, int? attachmentOwnerId)
        {
            var resourceAttachment = ts_evt.DataCache.GetDataNew<ts_DataResourceAttachment_C, ts_DataResourceAttachment>();
            resourceAttachment.AttachmentId = attachmentId;
            resourceAttachment.Note = null;
            resourceAttachment.ResourceId = attachmentParent.ResourceId;
            return resourceAttachment;
        }

        protected override Dispo.ts_DataResource GetAttachmentParent(ts_DataResourceAttachment attachmentLink)
        {
            // Unlike the id-based overload, this queries the current connection by the link's
            // ResourceId instead of the cache, and yields null when no resource row matches.
            return new Dispo.ts_DataResource_C(ts_evt.aktConnection, attachmentLink.ResourceId).FirstOrDefault();
        }

        protected override int GetAttachmentId(ts_DataResourceAttachment attachmentLink)
        {
            return attachmentLink.AttachmentId;
        }

        /// <summary>
        /// Read access needs only some user group for the resource's owner in the Certificate area,
        /// whatever its rights. A user with a read-only group for that owner passes, and a user
        /// with no group gets "Permission denied".
        /// </summary>
        protected override OperationResult CanReadAttachmentLinks(Dispo.ts_DataResource attachmentParent, ts_DataUser user)
        {
            if (user.GetUserGroup(attachmentParent.OwnerId, ts_DataPermission.ts_PermissionArea.Certificate) != null)
            {
                return OperationResult.Succeeded();
            }

            return OperationResult.Failed("Permission denied");
        }

        /// <summary>
        /// Write access also needs HasWriteRight on that group. A group without write right fails
        /// with the same "Permission denied" text as having no group at all, and
        /// newAttachmentLinkOwnerId plays no part in the check.
        /// </summary>
        protected override OperationResult CanWriteAttachmentLinks(Dispo.ts_DataResource attachmentParent, ts_DataUser user, int? newAttachmentLinkOwnerId)
        {
            var userGroup = user.GetUserGroup(attachmentParent.OwnerId, ts_DataPermission.ts_PermissionArea.Certificate);
            if (userGroup != null && userGroup.HasWriteRight)
            {
                return OperationResult.Succeeded();
            }

            return OperationResult.Failed("Permission denied");
        }

        [CanBeNull]
        protected override Dispo.ts_DataResource GetAttachmentParent(int attachmentParentId)
        {
            // Primary-key lookup in the data cache that returns null for an unknown id, as the
            // CanBeNull marker states.
            return ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<Dispo.ts_DataResource_C, Dispo.ts_DataResource>(attachmentParentId);
        }

        protected override IEnumerable<Dispo.ts_DataResource> GetAttachmentParents(int[] attachmentParentIds)
        {
            // Fetches several resources in one cache call instead of one lookup per id.
            return ts_evt.DataCache.GetDataByPrimaryKeys<Dispo.ts_DataResource_C, Dispo.ts_DataResource>(attachmentParentIds);
        }

        protected override IEnumerable<ts_DataResourceAttachment> GetAttachmentLinks(Dispo.ts_DataResource attachmentParent, ts_DataUser user)
        {
            // Loads the link rows of one resource through a collection built from the connection
            // and the resource; the user is not used for filtering here, since access is decided
            // in CanReadAttachmentLinks.
            return new ts_DataResourceAttachment_C(ts_evt.aktConnection, attachmentParent);
        }

        /// <summary>
        /// Category name given to the base class for attachments that belong to resources.
        /// </summary>
        protected override string AttachmentStorageCategory => "Resource";

        protected override IEnumerable<ts_DataResourceAttachment> GetAttachmentLinks(IEnumerable<Dispo.ts_DataResource> attachmentParents, ts_DataUser user)
        {
            // The parents are materialized into a list first, so the input sequence is enumerated
            // only once and the collection constructor receives a concrete list.
            return new ts_DataResourceAttachment_C(ts_evt.aktConnection, attachmentParents.ToList());
        }

        /// <summary>
        /// Returns the metadata of one attachment, looked up by its link id. Messages from the base
        /// class pass through to the client unchanged.
        /// </summary>
        public GetResourceAttachmentResponse GetResourceAttachment(GetResourceAttachmentRequest request)
        {
            // Called at the start of every operation before any data access.
            Jalbenov4Utilities.Initialize();

            GetResourceAttachmentResponse result;

            // Authentication failure ends the call with a fixed "Unknown User." before any
            // attachment lookup.
            var user = GetAuthenticatedUser();
            if (!user.Success)
            {
                result = new GetResourceAttachmentResponse
                {
                    Success = false,
                    Message = "Unknown User."
                };
                return result;
            }

            // On success, ReturnValue holds the pair of link row and attachment row that
            // GetResourceAttachment merges below.
            var getAttachmentResult = GetAttachmentAndAttachmentLink(request.ResourceAttachmentId, user.ReturnValue);
            if (!getAttachmentResult.Success)
            {
                result = new GetResourceAttachmentResponse
                {
                    Success = false,
                    Message = getAttachmentResult.Message
                };
                return result;
            }

            result = new GetResourceAttachmentResponse
            {
                ResourceAttachment = GetResourceAttachment(getAttachmentResult.ReturnValue),
                Success = true
            };
            return result;
        }

        /// <summary>
        /// Lists every attachment of one resource, each mapped through the same merge as the
        /// single-item call.
        /// </summary>
        public GetResourceAttachmentsResponse GetResourceAttachments(GetResourceAttachmentsRequest request)
        {
            Jalbenov4Utilities.Initialize();

            GetResourceAttachmentsResponse result;

            var user = GetAuthenticatedUser();
            if (!user.Success)
            {
                result = new GetResourceAttachmentsResponse
                {
                    Success = false,
                    Message = "Unknown User."
                };
                return result;
            }

            var getAttachmentsResult = GetParentsAttachmentsAndAttachmentLinks(request.ResourceId, user.ReturnValue);
            if (!getAttachmentsResult.Success)
            {
                result = new GetResourceAttachmentsResponse
                {
                    Success = false,
                    Message = getAttachmentsResult.Message
                };
                return result;
            }

            result = new GetResourceAttachmentsResponse
            {
                ResourceAttachments = getAttachmentsResult.ReturnValue.Select(GetResourceAttachment).ToArray(),
                Success = true
            };
            return result;
        }

        /// <summary>
        /// Streams an attachment's file content. RangeFrom and RangeTo are passed to the base class
        /// unchanged, so any byte-range handling happens there.
        /// </summary>
        public GetResourceAttachmentDataResponse GetResourceAttachmentData(GetResourceAttachmentDataRequest request)
        {
            Jalbenov4Utilities.Initialize();

            GetResourceAttachmentDataResponse result;

            var user = GetAuthenticatedUser();
            if (!user.Success)
            {
                // Even failure responses carry an empty MemoryStream, so the Stream member is
                // never null.
                result = new GetResourceAttachmentDataResponse
                {
                    Success = false,
                    Message = "Unknown User.",
                    Stream = new System.IO.MemoryStream()
                };
                return result;
            }

            var getAttachmentDataResult = GetAttachmentData(request.ResourceAttachmentId, user.ReturnValue, request.RangeFrom, request.RangeTo);
            if (!getAttachmentDataResult.Success)
            {
                result = new GetResourceAttachmentDataResponse
                {
                    Success = false,
                    Message = getAttachmentDataResult.Message,
                    Stream = new System.IO.MemoryStream()
                };
                return result;
            }

            result = new GetResourceAttachmentDataResponse
            {
                Success = true,
                Stream = getAttachmentDataResult.ReturnValue
            };
            return result;
        }

        /// <summary>
        /// Returns a thumbnail of an attachment, reusing the data response type. The requested Size
        /// and Portrait flag go to the base class as given.
        /// </summary>
        public GetResourceAttachmentDataResponse GetResourceAttachmentThumbnailData(GetResourceAttachmentThumbnailDataRequest request)
        {
            Jalbenov4Utilities.Initialize();

            GetResourceAttachmentDataResponse result;

            var user = GetAuthenticatedUser();
            if (!user.Success)
            {
                result = new GetResourceAttachmentDataResponse
                {
                    Success = false,
                    Message = "Unknown User.",
                    Stream = new System.IO.MemoryStream()
                };
                return result;
            }

            var getThumbnailResult = GetAttachmentThumbnail(request.ResourceAttachmentId, user.ReturnValue, request.Size, request.Portrait);
            if (!getThumbnailResult.Success)
            {
                result = new GetResourceAttachmentDataResponse
                {
                    Success = false,
                    Message = getThumbnailResult.Message,
                    Stream = new System.IO.MemoryStream()
                };
                return result;
            }

            result = new GetResourceAttachmentDataResponse
            {
                Success = true,
                Stream = getThumbnailResult.ReturnValue
            };
            return result;
        }

        /// <summary>
        /// Uploads a new file for a resource and links it, then returns the merged metadata of the
        /// new pair.
        /// </summary>
        public AddResourceAttachmentResponse AddResourceAttachment(AddResourceAttachmentRequest request)
        {
            Jalbenov4Utilities.Initialize();

            AddResourceAttachmentResponse result;

            var user = GetAuthenticatedUser();
            if (!user.Success)
            {
                result = new AddResourceAttachmentResponse
                {
                    Success = false,
                    Message = "Unknown User."
                };
                return result;
            }

            // The final argument is passed as null.
            var addAttachmentResult = AddAttachmentAndAttachmentLink(request.ResourceId, user.ReturnValue, request.FileName, request.Stream, null);
            if (!addAttachmentResult.Success)
            {
                // Any failure is reported with a fixed message, so the cause inside
                // addAttachmentResult.Message is not returned to the client.
                result = new AddResourceAttachmentResponse
                {
                    Success = false,
                    Message = "AddAttachment Failed"
                };
                return result;
            }

            result = new AddResourceAttachmentResponse
            {
                Success = true,
                ResourceAttachment = GetResourceAttachment(addAttachmentResult.ReturnValue)
            };
            return result;
        }

        /// <summary>
        /// Deletes one attachment together with its link, found by the link id.
        /// </summary>
        public DeleteResourceAttachmentResponse DeleteResourceAttachment(DeleteResourceAttachmentRequest request)
        {
            Jalbenov4Utilities.Initialize();

            DeleteResourceAttachmentResponse result;

            var user = GetAuthenticatedUser();
            if (!user.Success)
            {
                result = new DeleteResourceAttachmentResponse
                {
                    Success = false,
                    Message = "Unknown User."
                };
                return result;
            }

            var deleteAttachmentResult = DeleteAttachmentAndAttachmentLink(request.ResourceAttachmentId, user.ReturnValue);
            if (!deleteAttachmentResult.Success)
            {
                result = new DeleteResourceAttachmentResponse
                {
                    Success = false,
                    Message = deleteAttachmentResult.Message
                };
                return result;
            }

            result = new DeleteResourceAttachmentResponse
            {
                Success = true
            };
            return result;
        }

        /// <summary>
        /// Deletes all attachments of the resource given by ResourceId; the base class's failure
        /// message is returned as is.
        /// </summary>
        public DeleteResourceAttachmentsResponse DeleteResourceAttachments(DeleteResourceAttachmentsRequest request)
        {
            DeleteResourceAttachmentsResponse result;

            Jalbenov4Utilities.Initialize();
            var user = GetAuthenticatedUser();
            if (!user.Success)
            {
                result = new DeleteResourceAttachmentsResponse
                {
                    Success = false,
                    Message = "Unknown User."
                };
                return result;
            }

            var deleteAttachmentsResult = DeleteAllAttachments(request.ResourceId, user.ReturnValue);
            if (!deleteAttachmentsResult.Success)
            {
                result = new DeleteResourceAttachmentsResponse
                {
                    Success = false,
                    Message = deleteAttachmentsResult.Message
                };
                return result;
            }

            result = new DeleteResourceAttachmentsResponse
            {
                Success = true
            };
            return result;
        }

        /// <summary>
        /// Changes attachment metadata without touching the file content.
        /// </summary>
        public UpdateResourceAttachmentResponse UpdateResourceAttachment(UpdateResourceAttachmentRequest request)
        {
            Jalbenov4Utilities.Initialize();

            UpdateResourceAttachmentResponse result;

            var user = GetAuthenticatedUser();
            if (!user.Success)
            {
                result = new UpdateResourceAttachmentResponse
                {
                    Success = false,
                    Message = "Unknown User."
                };
                return result;
            }

            // The base class calls this callback on the loaded pair: the name is written to the
            // attachment row, while note and sort are written to the link row. The link id is read
            // from the nested ResourceAttachment of the request.
            var updateAttachmentResult = UpdateAttachmentAndAttachmentLink(request.ResourceAttachment.ResourceAttachmentId, user.ReturnValue, (attachment, attachmentLink) =>
            {
                attachment.AttachmentName = request.ResourceAttachment.Name;
                attachmentLink.Note = request.ResourceAttachment.Note;
                attachmentLink.Sort = request.ResourceAttachment.Sort;
            });

            if (!updateAttachmentResult.Success)
            {
                result = new UpdateResourceAttachmentResponse
                {
                    Success = false,
                    Message = updateAttachmentResult.Message
                };
                return result;
            }

            // The response is built from the pair the base class returns, so it shows the values
            // after the update.
            result = new UpdateResourceAttachmentResponse
            {
                Success = true,
                ResourceAttachment = GetResourceAttachment(updateAttachmentResult.ReturnValue)
            };
            return result;
        }

        /// <summary>
        /// Replaces the file content of an existing attachment under a new file name and returns
        /// its refreshed metadata.
        /// </summary>
        public UpdateResourceAttachmentDataResponse UpdateResourceAttachmentData(UpdateResourceAttachmentDataRequest request)
        {
            Jalbenov4Utilities.Initialize();

            UpdateResourceAttachmentDataResponse result;

            var user = GetAuthenticatedUser();
            if (!user.Success)
            {
                result = new UpdateResourceAttachmentDataResponse
                {
                    Success = false,
                    Message = "Unknown User."
                };
                return result;
            }

            var updateAttachmentDataResult = UpdateAttachmentData(request.ResourceAttachmentId, user.ReturnValue, request.FileName, request.Stream);
            if (!updateAttachmentDataResult.Success)
            {
                result = new UpdateResourceAttachmentDataResponse
                {
                    Success = false,
                    Message = updateAttachmentDataResult.Message
                };
                return result;
            }

            result = new UpdateResourceAttachmentDataResponse
            {
                Success = true,
                ResourceAttachment = GetResourceAttachment(updateAttachmentDataResult.ReturnValue)
            };
            return result;
        }

        /// <summary>
        /// Reports whether a resource has any attachments.
        /// </summary>
        public HasResourceAttachmentsResponse HasResourceAttachments(HasResourceAttachmentsRequest request)
        {
            Jalbenov4Utilities.Initialize();

            HasResourceAttachmentsResponse result;

            var user = GetAuthenticatedUser();
            if (!user.Success)
            {
                result = new HasResourceAttachmentsResponse
                {
                    Success = false,
                    Message = "Unknown User."
                };
                return result;
            }

            // Only the resource id is passed on; the authenticated user serves just as the gate
            // above, so the answer depends on the resource alone.
            var hasAttachmentsResult = AttachmentParentHasAttachments(request.ResourceId);
            if (!hasAttachmentsResult.Success)
            {
                result = new HasResourceAttachmentsResponse
                {
                    Success = false,
                    Message = hasAttachmentsResult.Message
                };
                return result;
            }

            result = new HasResourceAttachmentsResponse
            {
                Success = true,
                HasAttachments = hasAttachmentsResult.ReturnValue
            };
            return result;
        }

        /// <summary>
        /// Tuple adapter that lets Select use GetResourceAttachment as a method group on the base
        /// class's (link, attachment) pairs.
        /// </summary>
        private static ResourceAttachment GetResourceAttachment((ts_DataResourceAttachment, ts_DataAttachment) tuple) => GetResourceAttachment(tuple.Item1, tuple.Item2);
        /// <summary>
        /// Merges a link row and its attachment row into one client-facing contract, taking ids,
        /// note and sort from the link and name, length and original file name from the attachment.
        /// </summary>
        private static ResourceAttachment GetResourceAttachment(ts_DataResourceAttachment resourceAttachment, ts_DataAttachment attachment)
        {
            return new ResourceAttachment
            {
                ResourceId = resourceAttachment.ResourceId,
                Name = attachment.AttachmentName,
                ResourceAttachmentId = resourceAttachment.ResourceAttachmentId,
                CreatedOn = ts_DateTime.Min(attachment.CreateAt, resourceAttachment.CreateAt),
                LastModifiedOn = ts_DateTime.Max(attachment.LastModified, resourceAttachment.LastModified),
                FileLength = attachment.FileLength,
                Note = resourceAttachment.Note,
                OriginalFileName = attachment.OriginalFileName,
                Sort = resourceAttachment.Sort
            };
        }

        /// <summary>
        /// WCF calls a public static Configure method on the service class while building the host;
        /// this one applies the shared HTTP setup from the common settings.
        /// </summary>
        public static void Configure(ServiceConfiguration config)
        {
            config.ConfigureServiceForHttp<IResourceAttachmentService>(Jalbeno.WCF.Common.Properties.Settings.Default);
        }
    }
}
