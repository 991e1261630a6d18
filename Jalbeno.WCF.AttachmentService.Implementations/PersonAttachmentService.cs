/*
 * Exposes person attachments over WCF: listing, reading content and thumbnails, adding, updating,
 * deleting, checking for attachments, and moving attachments between persons. Every public
 * operation calls Jalbenov4Utilities.Initialize, resolves the authenticated user, hands the work
 * to an inherited helper of the generic AttachmentService base, and turns the OperationResult into
 * a response with Success and Message instead of throwing. The protected overrides supply what the
 * base needs for persons: loading parents and links, creating a new link, the storage directory
 * name and the read and write checks. Access is decided per owner group in the PersonenAttachments
 * permission area, and links marked public are readable by anyone.
 */
using Common.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using Jalbeno.Core.Settings;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Personal;
using Jalbeno.DataClasses.Security;
using Jalbeno.Framework;
using Jalbeno.Framework.Annotations;
using Jalbeno.Framework.Extensions;
using Jalbeno.Framework.Tools;
using Jalbeno.WCF.AttachmentService.Contracts;
using Jalbeno.WCF.AttachmentService.Contracts.DataContracts;
using Jalbeno.WCF.AttachmentService.Contracts.MessageContracts;
using Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts;
using Jalbeno.WCF.Common;
using Jalbeno.WCF.Common.Properties;

namespace Jalbeno.WCF.AttachmentService.Implementations
{
    /// <summary>
    /// PerCall creates a new instance for each request, so m_log and any base state are never
    /// shared between calls.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
    [VerifyDatabaseIdentifier]
    public class PersonAttachmentService : AttachmentService<ts_DataPerson, ts_DataPersonAttachment, ts_DataPersonAttachment_C>, IPersonAttachmentService
    {
        /// <summary>
        /// The same log instance given to the base; used here for failed adds and for rejected
        /// owner groups in CanWriteAttachmentLinks.
        /// </summary>
        private readonly ILog m_log;

        public PersonAttachmentService(ISettingsService settingsService, ILog log)
            : base(settingsService, log)
        {
            m_log = log;
        }

        #region IPersonAttachmentService Members

        public GetPersonAttachmentResponse GetPersonAttachment(GetPersonAttachmentRequest request)
        {
            // Every operation makes this call before authentication and any data access; keep that
            // order when adding operations.
            Jalbenov4Utilities.Initialize();
            OperationResult<ts_DataUser> authenticatedUser = GetAuthenticatedUser();
            // The reason for the failure is dropped; callers only ever see the fixed "Unknown
            // User." message.
            if (authenticatedUser.Failed())
            {
                return new GetPersonAttachmentResponse { Success = false, Message = "Unknown User." };
            }

            var result = GetAttachmentAndAttachmentLink(request.PersonAttachmentId, authenticatedUser.ReturnValue);
            if (result.Failed())
            {
                return new GetPersonAttachmentResponse { Success = false, Message = result.Message };
            }

            // The helper returns the link together with its attachment record, and both are merged
            // into one contract object.
            return new GetPersonAttachmentResponse { PersonAttachment = GetPersonAttachment(result.ReturnValue), Success = true };
        }

        public GetPersonAttachmentsResponse GetPersonAttachments(GetPersonAttachmentsRequest request)
        {
            Jalbenov4Utilities.Initialize();
            OperationResult<ts_DataUser> authenticatedUser = GetAuthenticatedUser();
            if (authenticatedUser.Failed())
            {
                return new GetPersonAttachmentsResponse { Success = false, Message = "Unknown User." };
            }

            var result = GetParentsAttachmentsAndAttachmentLinks(request.PersonId, authenticatedUser.ReturnValue);
            if (result.Failed())
            {
                return new GetPersonAttachmentsResponse { Success = false, Message = result.Message };
            }

            // to avoid multiple enumeration of result, we have to assign the
            // unfiltered collection first, so the new filtered collection
            // will enumerate the unfiltered collection only once
            IEnumerable<(ts_DataPersonAttachment, ts_DataAttachment)> filteredAttachmentLinks = result.ReturnValue;
            // A null criterion means no filtering; both set means AND, e.g. Photo with CategoryId
            // 3 keeps only links whose Category is Foto and whose category id is 3. The Where
            // calls are deferred and run once in ToArray below.
            if (request.SpecialPictureUsage != null)
            {
                filteredAttachmentLinks = filteredAttachmentLinks.Where(t =>
                    IsMatchingSpecialPictureUsage(t.Item1, request.SpecialPictureUsage.Value));
            }
            if (request.CategoryId != null)
            {
                filteredAttachmentLinks = filteredAttachmentLinks.Where(t =>
                    t.Item1.AttachmentCategoryId == (int)request.CategoryId);
            }
            return new GetPersonAttachmentsResponse { PersonAttachments = filteredAttachmentLinks.Select(GetPersonAttachment).ToArray(), Success = true };
        }

        /// <summary>
        /// Maps the contract enum onto the stored SpecialUsages value; Undefined or any other value
        /// hits default, so asking for it returns an empty list rather than all attachments.
        /// </summary>
        private bool IsMatchingSpecialPictureUsage(ts_DataPersonAttachment personAttachment, SpecialPictureUsage specialPictureUsage)
        {
            switch (specialPictureUsage)
            {
                case SpecialPictureUsage.Photo:
                    return personAttachment.Category == SpecialUsages.Foto;
                case SpecialPictureUsage.Import:
                    return personAttachment.Category == SpecialUsages.Import;
                default:
                    return false;
            }
        }

        public GetPersonsAttachmentsResponse GetPersonsAttachments(GetPersonsAttachmentsRequest request)
        {
            Jalbenov4Utilities.Initialize();
            OperationResult<ts_DataUser> authenticatedUser = GetAuthenticatedUser();
            if (authenticatedUser.Failed())
            {
                return new GetPersonsAttachmentsResponse { Success = false, Message = "Unknown User." };
            }

            // Stays null when neither criterion is set, so the helper gets no predicate and
            // returns every readable link.
            Func<ts_DataPersonAttachment, bool> filter = null;
            if (request.SpecialPictureUsage != null || request.CategoryId != null)
            {
                // Gives the same AND result as the chained Where calls in GetPersonAttachments,
                // but as one predicate: a usage mismatch rejects the link at once, otherwise only
                // the category, if given, decides.
                filter = (ts_DataPersonAttachment al) =>
                {
                    if (request.SpecialPictureUsage != null)
                    {
                        if (IsMatchingSpecialPictureUsage(al, request.SpecialPictureUsage.Value))
                        {
                            return request.CategoryId != null ? al.AttachmentCategoryId == (int)request.CategoryId : true;
                        }

                        return false;
                    }
                    else
                    {
                        return request.CategoryId != null ? al.AttachmentCategoryId == (int)request.CategoryId : true;
                    }
                };
            }   

            var result = GetParentsAttachmentsAndAttachmentLinks(request.PersonIds, authenticatedUser.ReturnValue, filter);
            if (result.Failed())
            {
                return new GetPersonsAttachmentsResponse { Success = false, Message = result.Message };
            }

            return new GetPersonsAttachmentsResponse { PersonAttachments = result.ReturnValue.Select(GetPersonAttachment).ToArray(), Success = true };
        }

        public GetPersonAttachmentDataResponse GetPersonAttachmentData(GetPersonAttachmentDataRequest request)
        {
            Jalbenov4Utilities.Initialize();
            OperationResult<ts_DataUser> authenticatedUser = GetAuthenticatedUser();
            if (authenticatedUser.Failed())
            {
                // Failure responses still carry an empty MemoryStream, so the Stream in a response
                // is never null, whatever the outcome.
                return new GetPersonAttachmentDataResponse { Success = false, Message = "Unknown User.", Stream = new MemoryStream() };
            }

            // RangeFrom and RangeTo are passed on unchanged so that the helper can return part of
            // the content.
            var result = GetAttachmentData(request.PersonAttachmentId, authenticatedUser.ReturnValue, request.RangeFrom, request.RangeTo);
            if (result.Failed())
            {
                return new GetPersonAttachmentDataResponse { Success = false, Message = result.Message, Stream = new MemoryStream() };
            }

            return new GetPersonAttachmentDataResponse { Success = true, Stream = result.ReturnValue };
        }

        public GetPersonAttachmentDataResponse GetPersonAttachmentThumbnailData(GetPersonAttachmentThumbnailDataRequest request)
        {
            Jalbenov4Utilities.Initialize();
            OperationResult<ts_DataUser> authenticatedUser = GetAuthenticatedUser();
            if (authenticatedUser.Failed())
            {
                return new GetPersonAttachmentDataResponse { Success = false, Message = "Unknown User.", Stream = new MemoryStream() };
            }

            // Size and Portrait are only passed through; how the thumbnail is built is up to the
            // inherited GetAttachmentThumbnail.
            var result = GetAttachmentThumbnail(request.PersonAttachmentId, authenticatedUser.ReturnValue, request.Size, request.Portrait);
            if (result.Failed())
            {
                return new GetPersonAttachmentDataResponse { Success = false, Message = result.Message, Stream = new MemoryStream() };
            }

            return new GetPersonAttachmentDataResponse { Success = true, Stream = result.ReturnValue };
        }

        public AddPersonAttachmentResponse AddPersonAttachment(AddPersonAttachmentRequest request)
        {
            Jalbenov4Utilities.Initialize();
            OperationResult<ts_DataUser> authenticatedUser = GetAuthenticatedUser();
            if (authenticatedUser.Failed())
            {
                return new AddPersonAttachmentResponse { Success = false, Message = "Unknown User." };
            }

            // OwnerId is passed as the owner of the new link; CreateNewAttachmentLink below throws
            // ArgumentNullException if it reaches it as null.
            var addAttachmentResult = AddAttachmentAndAttachmentLink(request.PersonId, authenticatedUser.ReturnValue, request.FileName, request.Stream, request.OwnerId);
            if (addAttachmentResult.Failed())
            {
                // Only the add path logs failures. The lambda form builds the message only if the
                // Error level is enabled, and the result's Error goes with it.
                m_log.Error(m => m("AddAttachmentAndAttachmentLink Failed.".AddWithSpace(addAttachmentResult.Message)), addAttachmentResult.Error);
                return new AddPersonAttachmentResponse { Success = false, Message = "AddAttachment Failed.".AddWithSpace(addAttachmentResult.Message) };
            }

            return new AddPersonAttachmentResponse { Success = true, PersonAttachment = GetPersonAttachment(addAttachmentResult.ReturnValue) };
        }

        public DeletePersonAttachmentResponse DeletePersonAttachment(DeletePersonAttachmentRequest request)
        {
            Jalbenov4Utilities.Initialize();
            OperationResult<ts_DataUser> authenticatedUser = GetAuthenticatedUser();
            if (authenticatedUser.Failed())
            {
                return new DeletePersonAttachmentResponse { Success = false, Message = "Unknown User." };
            }

            var result = DeleteAttachmentAndAttachmentLink(request.PersonAttachmentId, authenticatedUser.ReturnValue);
            if (result.Failed())
            {
                return new DeletePersonAttachmentResponse { Success = false, Message = result.Message };
            }

            return new DeletePersonAttachmentResponse { Success = true };
        }

        public UpdatePersonAttachmentResponse UpdatePersonAttachment(UpdatePersonAttachmentRequest request)
        {
            Jalbenov4Utilities.Initialize();
            OperationResult<ts_DataUser> authenticatedUser = GetAuthenticatedUser();
            if (authenticatedUser.Failed())
            {
                return new UpdatePersonAttachmentResponse { Success = false, Message = "Unknown User." };
            }

            // The callback copies every editable field from the contract, so fields left unset in
            // the request overwrite the stored values. OwnerId is also passed as the new owner id,
            // so the write check runs against the owner group the link is being moved to.
            var result = UpdateAttachmentAndAttachmentLink(request.PersonAttachment.PersonAttachmentId, authenticatedUser.ReturnValue,
                (attachment, attachmentLink) =>
                {
                    attachment.AttachmentName = request.PersonAttachment.Name;
                    attachmentLink.OwnerGroupId = request.PersonAttachment.OwnerId;
                    attachmentLink.AttachmentCategoryId = request.PersonAttachment.CategoryId;
                    // Undefined clears Category; any other value is cast by number to
                    // SpecialUsages. GetPersonAttachment casts back with null turned into 0, so
                    // both enums must keep matching numeric values.
                    attachmentLink.Category = request.PersonAttachment.PictureUsage != SpecialPictureUsage.Undefined
                                              ? ((SpecialUsages)request.PersonAttachment.PictureUsage)
                                              : (SpecialUsages?)null;
                    attachmentLink.Note = request.PersonAttachment.Note;
                    attachmentLink.PublicPermission = request.PersonAttachment.PublicPermission;
                    attachmentLink.Sort = request.PersonAttachment.Sort;
                }, request.PersonAttachment.OwnerId);

            if (result.Failed())
            {
                return new UpdatePersonAttachmentResponse { Success = false, Message = result.Message };
            }

            return new UpdatePersonAttachmentResponse { Success = true, PersonAttachment = GetPersonAttachment(result.ReturnValue) };
        }

        public UpdatePersonAttachmentDataResponse UpdatePersonAttachmentData(UpdatePersonAttachmentDataRequest request)
        {
            Jalbenov4Utilities.Initialize();
            OperationResult<ts_DataUser> authenticatedUser = GetAuthenticatedUser();
            if (authenticatedUser.Failed())
            {
                return new UpdatePersonAttachmentDataResponse { Success = false, Message = "Unknown User." };
            }

            var result = UpdateAttachmentData(request.PersonAttachmentId, authenticatedUser.ReturnValue, request.FileName, request.Stream);
            if (result.Failed())
            {
                return new UpdatePersonAttachmentDataResponse { Success = false, Message = result.Message };
            }

            return new UpdatePersonAttachmentDataResponse { Success = true, PersonAttachment = GetPersonAttachment(result.ReturnValue) };
        }

        public HasPersonAttachmentsResponse HasPersonAttachments(HasPersonAttachmentsRequest request)
        {
            Jalbenov4Utilities.Initialize();
            OperationResult<ts_DataUser> authenticatedUser = GetAuthenticatedUser();
            if (authenticatedUser.Failed())
            {
                return new HasPersonAttachmentsResponse { Success = false, Message = "Unknown User." };
            }

            // Only the person id goes to the helper; the user is authenticated above but not
            // passed here.
            var result = AttachmentParentHasAttachments(request.PersonId);
            if (result.Failed())
            {
                return new HasPersonAttachmentsResponse { Success = false, Message = result.Message };
            }

            return new HasPersonAttachmentsResponse { Success = true, HasAttachments = result.ReturnValue };
        }

        public MergePersonAttachmentResponse MergePersons(MergePersonAttachmentRequest request)
        {
            Jalbenov4Utilities.Initialize();
            OperationResult<ts_DataUser> authenticatedUser = GetAuthenticatedUser();
            if (authenticatedUser.Failed())
            {
                return new MergePersonAttachmentResponse { Success = false, Message = "Unknown User." };
            }

            // Zero is treated as a missing id; it is rejected before anything is loaded.
            if (request.NotMergedPersonId == 0 || request.PersonId == 0)
            {
                return new MergePersonAttachmentResponse { Success = false, Message = "PersonId is '0'" };
            }

            // Merging a person into itself is rejected with the id in the message.
            if (request.NotMergedPersonId == request.PersonId)
            {
                return new MergePersonAttachmentResponse { Success = false, Message = string.Format("PersonIds is identical '{0}'", request.PersonId) };
            }

            ts_DataPerson notMergedPerson = ts_evt.DataCache.GetDataByPrimaryKey<ts_DataPerson_C, ts_DataPerson>(request.NotMergedPersonId);

            // The collection is built without a user; access is checked explicitly for each link
            // in the next step instead.
            var attachmentLinks = new ts_DataPersonAttachment_C(ts_evt.aktConnection, (ts_DataUser)null, notMergedPerson);
            // All links are checked before any is changed, so a single link the caller cannot
            // write aborts the merge with nothing moved. FirstOrDefault stops at the first
            // failure. A null new owner id means each link's own owner group is checked.
            OperationResult permission = attachmentLinks.Select(attachmentLink => CanWriteAttachmentLink(attachmentLink, authenticatedUser.ReturnValue, null))
                .FirstOrDefault(result => result.Failed());
            if (permission != null)
            {
                return new MergePersonAttachmentResponse { Success = false, Message = permission.Message };
            }

            string message = null;
            // The same collection is enumerated a second time. Links are saved one at a time, so
            // if a save fails, links saved before it already point to the target person; nothing
            // here undoes them.
            foreach (ts_DataPersonAttachment attachmentLink in attachmentLinks)
            {
                attachmentLink.PersonId = request.PersonId;
                if (!attachmentLink.Save(ref message))
                {
                    return new MergePersonAttachmentResponse { Success = false, Message = message };
                }
            }
            return new MergePersonAttachmentResponse { Success = true };
        }

        #endregion

        /// <summary>
        /// The returned name is used as the storage directory name; changing it would leave
        /// existing stored files where the service no longer looks.
        /// </summary>
        protected override string AttachmentStorageCategory
        {
            get
            {
                // ATTENTION: For backward compatibility, you have to ensure that the used directory name
                // doesn't differ from the one used in legacy WCF service implementation.
                return "PersonAttachments";
            }
        }

        /// <summary>
        /// The parameter is annotated NotNull but is nullable, so the null case is checked at run
        /// time and ends in an exception rather than an OperationResult.
        /// </summary>
        protected override ts_DataPersonAttachment CreateNewAttachmentLink(ts_DataPerson attachmentParent, int attachmentId, [NotNull] int? attachmentOwnerId)
        {
            if (!attachmentOwnerId.HasValue)
            {
                throw new ArgumentNullException("attachmentOwnerId");
            }

            // New links start with no category or special usage, sort 0 and Private, so only
            // members of the given owner group can read them until they are updated.
            var attachmentLink = ts_evt.DataCache.GetDataNew<ts_DataPersonAttachment_C, ts_DataPersonAttachment>();
            attachmentLink.AttachmentId = attachmentId;
            attachmentLink.PersonId = attachmentParent.PersonId;
            attachmentLink.AttachmentCategoryId = null;
            attachmentLink.Category = null;
            attachmentLink.Note = null;
            attachmentLink.PublicPermission = PublicPermission.Private;
            attachmentLink.Sort = 0;
            attachmentLink.OwnerGroupId = attachmentOwnerId.Value;
            return attachmentLink;
        }

        /// <summary>
        /// Always succeeds; reading is restricted per link by CanReadAttachmentLink and by the
        /// filtering in GetAttachmentLinks.
        /// </summary>
        protected override OperationResult CanReadAttachmentLinks(ts_DataPerson attachmentParent, ts_DataUser user)
        {
            // general permission to read will be checked afterwards
            return OperationResult.Succeeded();
        }

        /// <summary>
        /// Owner group resolution: an explicit new owner id must exist in the data cache, or the
        /// call fails with an error log; without one, the parent person's BesitzerGruppe is used.
        /// Either way the user then needs write rights for that group in PersonenAttachments.
        /// </summary>
        protected override OperationResult CanWriteAttachmentLinks(ts_DataPerson attachmentParent, ts_DataUser user, int? newAttachmentLinkOwnerId)
        {
            // check write permissions at the first place, because we don't want to give any static data to a guest user
            ts_DataOwnerGroup ownerGroup = null;
            if (newAttachmentLinkOwnerId != null)
            {
                ownerGroup = ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataOwnerGroup_C, ts_DataOwnerGroup>(newAttachmentLinkOwnerId.Value);
                if (ownerGroup == null)
                {
                    string message = string.Format("Unknown owner group or permission denied. OwnerId = {0}.", newAttachmentLinkOwnerId.Value);
                    m_log.Error(message);
                    return OperationResult.Failed(message);
                }
            }
            
            // parent person is attachment owner if no owner group is defined.
            if (ownerGroup == null)
            {
                ownerGroup = attachmentParent.BesitzerGruppe;
            }

            // A null result means the user has no permission entry for this group and area, and it
            // is refused just like an entry without write rights.
            ts_DataPermission userGroup = user.GetUserGroup(ownerGroup, ts_DataPermission.ts_PermissionArea.PersonenAttachments);
            if (userGroup == null || !userGroup.HasWriteRight)
            {
                string message = string.Format("Permission denied to create attachment links for owner {0} (ID {1}).", ownerGroup.Name, ownerGroup.OwnerGroupId);
                m_log.Info(message);
                return OperationResult.Failed(message);
            }

            return OperationResult.Succeeded();
        }

        /// <summary>
        /// A Private link needs any permission entry for its owner group, read-only included;
        /// public links are readable without one.
        /// </summary>
        protected override OperationResult CanReadAttachmentLink(ts_DataPersonAttachment attachmentLink, ts_DataUser user)
        {
            ts_DataPermission userGroup = user.GetUserGroup(attachmentLink.OwnerGroup, ts_DataPermission.ts_PermissionArea.PersonenAttachments);
            if (!CanReadAttachment(attachmentLink, userGroup))
            {
                return OperationResult.Failed("Permission denied");
            }

            return OperationResult.Succeeded();
        }

        /// <summary>
        /// A given new owner id is looked up with OrDefault and used as found, without the separate
        /// unknown-group error that CanWriteAttachmentLinks returns. Only the target group's write
        /// right is checked then, not the link's current group.
        /// </summary>
        protected override OperationResult CanWriteAttachmentLink(ts_DataPersonAttachment attachmentLink, ts_DataUser user, int? newAttachmentLinkOwnerId)
        {
            ts_DataOwnerGroup ownerGroup;
            if (newAttachmentLinkOwnerId != null)
            {
                ownerGroup = ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataOwnerGroup_C, ts_DataOwnerGroup>(newAttachmentLinkOwnerId.Value);
            }
            else
            {
                ownerGroup = attachmentLink.OwnerGroup;
            }

            ts_DataPermission userGroup = user.GetUserGroup(ownerGroup, ts_DataPermission.ts_PermissionArea.PersonenAttachments);
            if (userGroup == null || !userGroup.HasWriteRight)
            {
                return OperationResult.Failed("Permission denied");
            }
            return OperationResult.Succeeded();
        }

        [CanBeNull]
        protected override ts_DataPerson GetAttachmentParent(ts_DataPersonAttachment attachmentLink)
        {
            // Loads the person by the link's PersonId; a missing person gives null, as the
            // CanBeNull annotation states.
            var parentCollection = new ts_DataPerson_C(ts_evt.aktConnection, attachmentLink.PersonId);
            return parentCollection.FirstOrDefault();
        }

        /// <summary>
        /// The link's AttachmentId ties it to the shared attachment record.
        /// </summary>
        protected override int GetAttachmentId(ts_DataPersonAttachment attachmentLink)
        {
            return attachmentLink.AttachmentId;
        }

        protected override ts_DataPerson GetAttachmentParent(int attachmentParentId)
        {
            // Same lookup as above but by id directly; returns null if no person matches.
            var parentCollection = new ts_DataPerson_C(ts_evt.aktConnection, attachmentParentId);
            return parentCollection.FirstOrDefault();
        }

        protected override IEnumerable<ts_DataPerson> GetAttachmentParents(int[] attachmentParentIds)
        {
            // Achtung: es muss mit einem FilterObject das Objekt geladen werden!!!
            var personIds = attachmentParentIds.JoinToString(",");
            // The ids are joined into one comma-separated list, e.g. [5, 8] becomes "5,8", and
            // loaded in one query with no user restriction.
            var filter = new PersonFilter(personIds);
            return new ts_DataPerson_C(ts_evt.aktConnection, filter, (ts_DataUser)null);
        }

        protected override IEnumerable<ts_DataPersonAttachment> GetAttachmentLinks(ts_DataPerson attachmentParent, ts_DataUser user)
        {
            // The collection is built with the user; when a user is given, links are also filtered
            // by owner group and public flag. ToList runs the deferred filter once, so the result
            // can be enumerated again without repeating the checks.
            IList<ts_DataPersonAttachment> attachmentLinks = new ts_DataPersonAttachment_C(ts_evt.aktConnection, user, attachmentParent);
            if(user != null)
            {
                attachmentLinks = FilterLinksByReadPermission(attachmentLinks, user).ToList();
            }
            return attachmentLinks;
        }

        /// <summary>
        /// Same as the single-parent overload, but loads the links of all given persons in one
        /// collection.
        /// </summary>
        protected override IEnumerable<ts_DataPersonAttachment> GetAttachmentLinks(IEnumerable<ts_DataPerson> attachmentParents, ts_DataUser user)
        {
            IList<ts_DataPersonAttachment> attachmentLinks = new ts_DataPersonAttachment_C(ts_evt.aktConnection, user, attachmentParents);
            if (user != null)
            {
                attachmentLinks = FilterLinksByReadPermission(attachmentLinks, user).ToList();
            }
            return attachmentLinks;
        }

        private static IEnumerable<ts_DataPersonAttachment> FilterLinksByReadPermission(IEnumerable<ts_DataPersonAttachment> attachmentLinks, ts_DataUser user)
        {
            // Builds the lookup once per call instead of once per link. Only key presence is used
            // later; the write flag values are not read. ToDictionary throws if two entries in
            // this area share the same owner group.
            var groupPermissions = user.UserGroups
                .Where(ug => ug.PermissionArea == ts_DataPermission.ts_PermissionArea.PersonenAttachments)
                .ToDictionary(ug => ug.OwnerGroup, ug => ug.HasWritePermission);
            attachmentLinks = attachmentLinks.Where(pa => CanReadAttachment(pa, groupPermissions));
            return attachmentLinks;
        }

        private static PersonAttachment GetPersonAttachment((ts_DataPersonAttachment, ts_DataAttachment) tuple)
        {
            return GetPersonAttachment(tuple.Item1, tuple.Item2);
        }

        private static PersonAttachment GetPersonAttachment(ts_DataPersonAttachment personAttachment, ts_DataAttachment attachment)
        {
            // The link and its attachment record each have their own timestamps, so CreatedOn
            // takes the earlier and LastModifiedOn the later: a link created after its file shows
            // the file's creation time. A null Category becomes value 0 of SpecialPictureUsage.
            return new PersonAttachment
            {
                PersonId = personAttachment.PersonId,
                Name = attachment.AttachmentName,
                PersonAttachmentId = personAttachment.PersonAttachmentsId,
                OwnerId = personAttachment.OwnerGroupId,
                CategoryId = personAttachment.AttachmentCategoryId,
                CreatedOn = ts_DateTime.Min(attachment.CreateAt, personAttachment.CreateAt),
                LastModifiedOn = ts_DateTime.Max(attachment.LastModified, personAttachment.LastModified),
                FileLength = attachment.FileLength,
                PictureUsage = (SpecialPictureUsage)(personAttachment.Category ?? 0),
                Note = personAttachment.Note,
                OriginalFileName = attachment.OriginalFileName,
                Sort = personAttachment.Sort,
                PublicPermission = personAttachment.PublicPermission
            };
        }

        /// <summary>
        /// Bulk variant for filtering lists: one dictionary lookup per link. Private requires
        /// membership in the owner group; both public values allow reading; any other value denies.
        /// </summary>
        private static bool CanReadAttachment(ts_DataPersonAttachment attachment, Dictionary<ts_DataOwnerGroup, GroupRight> groupPermissions)
        {
            switch (attachment.PublicPermission)
            {
                case PublicPermission.Private: return groupPermissions.ContainsKey(attachment.OwnerGroup);
                case PublicPermission.PublicReadOnly:
                case PublicPermission.PublicReadWrite: return true;
                default: return false;
            }
        }

        /// <summary>
        /// Single-link variant with the same rules; the presence of a permission entry alone counts
        /// as read access for Private links.
        /// </summary>
        private static bool CanReadAttachment(ts_DataPersonAttachment attachment, [CanBeNull] ts_DataPermission groupPermission)
        {
            switch (attachment.PublicPermission)
            {
                case PublicPermission.Private: return groupPermission != null;
                case PublicPermission.PublicReadOnly:
                case PublicPermission.PublicReadWrite: return true;
                default: return false;
            }
        }

        /// <summary>
        /// WCF calls a public static Configure(ServiceConfiguration) on the service type to apply
        /// configuration in code; here the HTTP setup comes from Settings.Default.
        /// </summary>
        public static void Configure(ServiceConfiguration config)
        {
            Configuration.ConfigureServiceForHttp<IPersonAttachmentService>(config, Settings.Default);
        }
    }
}
