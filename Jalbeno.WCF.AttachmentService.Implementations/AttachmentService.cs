using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Common.Logging;
using Jalbeno.Core.Settings;
using Jalbeno.DataClasses;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Security;
using Jalbeno.Framework;

namespace Jalbeno.WCF.AttachmentService.Implementations
{
    /// <summary>
    /// The work the attachment services share. A file's content lies in the folder of the service's
    /// AttachmentStorageCategory under the storage root, named by its attachment's id; a ts_DataAttachment row
    /// describes it, and a link row (TLink) ties it to its parent (TParent). The subclasses tell how parents and
    /// links are found and who may read and write them. The members answer a failure with a message, never
    /// with an exception.
    /// </summary>
    public abstract class AttachmentService<TParent, TLink, TLinkCollection>
        where TParent : ts_DataClass
        where TLink : ts_DataClass, ts_IDataChangeTimes, new()
    {
        private readonly ISettingsService m_settingsService;

        private readonly ILog m_log;

        protected AttachmentService(ISettingsService settingsService, ILog log)
        {
            m_settingsService = settingsService;
            m_log = log;
        }

        /// <summary>
        /// The name of the folder this service's files are stored in.
        /// </summary>
        protected abstract string AttachmentStorageCategory { get; }

        /// <summary>
        /// True when the parent is its own link: it refers to its one attachment itself.
        /// </summary>
        protected virtual bool AttachmentLinkIsAttachmentParent => false;

        /// <summary>
        /// A new, unsaved link of the attachment to the parent; it is saved by the caller.
        /// </summary>
        protected abstract TLink CreateNewAttachmentLink(TParent attachmentParent, int attachmentId, int? attachmentOwnerId);

        protected abstract OperationResult CanReadAttachmentLinks(TParent attachmentParent, ts_DataUser user);

        protected abstract OperationResult CanWriteAttachmentLinks(TParent attachmentParent, ts_DataUser user, int? newAttachmentLinkOwnerId);

        /// <summary>
        /// Whether the user may read this link, asked after CanReadAttachmentLinks; yes unless overridden.
        /// </summary>
        protected virtual OperationResult CanReadAttachmentLink(TLink attachmentLink, ts_DataUser user)
        {
            return OperationResult.Succeeded();
        }

        /// <summary>
        /// Whether the user may change or delete this link, asked after CanWriteAttachmentLinks; yes unless
        /// overridden.
        /// </summary>
        protected virtual OperationResult CanWriteAttachmentLink(TLink attachmentLink, ts_DataUser user, int? newAttachmentLinkOwnerId)
        {
            return OperationResult.Succeeded();
        }

        protected abstract TParent GetAttachmentParent(TLink attachmentLink);

        protected abstract TParent GetAttachmentParent(int attachmentParentId);

        protected abstract int GetAttachmentId(TLink attachmentLink);

        protected abstract IEnumerable<TLink> GetAttachmentLinks(TParent attachmentParent, ts_DataUser user);

        /// <summary>
        /// The parents of the ids that exist.
        /// </summary>
        protected virtual IEnumerable<TParent> GetAttachmentParents(int[] attachmentParentIds)
        {
            return attachmentParentIds.Select(id => GetAttachmentParent(id)).Where(parent => parent != null);
        }

        protected virtual IEnumerable<TLink> GetAttachmentLinks(IEnumerable<TParent> attachmentParents, ts_DataUser user)
        {
            return attachmentParents.SelectMany(attachmentParent => GetAttachmentLinks(attachmentParent, user));
        }

        /// <summary>
        /// Takes the attachment from a parent that is its own link (see AttachmentLinkIsAttachmentParent); the
        /// parent is saved afterwards.
        /// </summary>
        protected virtual void RemoveAttachmentFromParent(TParent attachmentParent, ts_DataAttachment attachment)
        {
        }

        /// <summary>
        /// The user the call was made by.
        /// </summary>
        protected OperationResult<ts_DataUser> GetAuthenticatedUser()
        {
            return Try(() =>
            {
                var user = ts_evt.Security.User;
                return user == null ? OperationResult<ts_DataUser>.Failed("Unknown User.") : OperationResult<ts_DataUser>.Succeeded(user);
            });
        }

        /// <summary>
        /// The link and its attachment, if the user may read them.
        /// </summary>
        /// <param name="readOnly">Whether the caller only reads them; they are loaded anew either way.</param>
        /// <param name="filter">A condition the link must meet as well, or null.</param>
        protected OperationResult<(TLink, ts_DataAttachment)> GetAttachmentAndAttachmentLink(int attachmentLinkId, ts_DataUser user, bool readOnly = true,
            Func<TLink, bool> filter = null)
        {
            return Try(() => LoadAttachment(attachmentLinkId, user, false, null, filter));
        }

        /// <summary>
        /// The links of the parent that the user may read, with their attachments.
        /// </summary>
        protected OperationResult<List<(TLink, ts_DataAttachment)>> GetParentsAttachmentsAndAttachmentLinks(int attachmentParentId, ts_DataUser user)
        {
            return Try(() =>
            {
                var attachmentParent = GetAttachmentParent(attachmentParentId);
                var permission = attachmentParent == null ? ParentNotFound(attachmentParentId) : CanReadAttachmentLinks(attachmentParent, user);
                return permission.Success
                    ? OperationResult<List<(TLink, ts_DataAttachment)>>.Succeeded(GetReadableAttachments(GetAttachmentLinks(attachmentParent, user), user, null))
                    : OperationResult<List<(TLink, ts_DataAttachment)>>.Failed(permission.Message);
            });
        }

        /// <summary>
        /// The links of those of the parents whose links the user may read, that the user may read and that pass
        /// the filter (if any), with their attachments.
        /// </summary>
        protected OperationResult<List<(TLink, ts_DataAttachment)>> GetParentsAttachmentsAndAttachmentLinks(int[] attachmentParentIds, ts_DataUser user,
            Func<TLink, bool> filter = null)
        {
            return Try(() =>
            {
                var attachmentParents = GetAttachmentParents(attachmentParentIds).Where(parent => CanReadAttachmentLinks(parent, user).Success).ToList();
                return OperationResult<List<(TLink, ts_DataAttachment)>>.Succeeded(
                    GetReadableAttachments(GetAttachmentLinks(attachmentParents, user), user, filter));
            });
        }

        /// <summary>
        /// The attachment's content: all of it, or the bytes from rangeFrom to rangeTo (both included; from the
        /// start or to the end when one is left out).
        /// </summary>
        protected OperationResult<Stream> GetAttachmentData(int attachmentLinkId, ts_DataUser user, long? rangeFrom = null, long? rangeTo = null)
        {
            return Try(() =>
            {
                var result = LoadAttachment(attachmentLinkId, user, false, null);
                if (!result.Success)
                {
                    return OperationResult<Stream>.Failed(result.Message);
                }

                var attachment = result.ReturnValue.Item2;
                var file = new FileStream(GetFilePath(attachment), FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                if (rangeFrom == null && rangeTo == null)
                {
                    return OperationResult<Stream>.Succeeded(file);
                }

                using (file)
                {
                    long from = rangeFrom ?? 0, to = rangeTo ?? attachment.FileLength - 1;
                    if (from < 0 || from > to || to >= attachment.FileLength)
                    {
                        return OperationResult<Stream>.Failed($"Invalid range {from}-{to} of an attachment of {attachment.FileLength} bytes.");
                    }

                    file.Position = from;
                    return OperationResult<Stream>.Succeeded(new MemoryStream(new BinaryReader(file).ReadBytes((int)(to - from + 1))));
                }
            });
        }

        /// <summary>
        /// The attachment's image as a PNG of the size asked for: that height in portrait, else that width. It
        /// is made once and then served from the cache.
        /// </summary>
        protected OperationResult<Stream> GetAttachmentThumbnail(int attachmentLinkId, ts_DataUser user, int size, bool portrait)
        {
            return Try(() =>
            {
                var result = LoadAttachment(attachmentLinkId, user, false, null);
                if (!result.Success)
                {
                    return OperationResult<Stream>.Failed(result.Message);
                }

                var attachment = result.ReturnValue.Item2;
                var cacheFileName = $"{attachment.AttachmentId}_{size}_{(portrait ? "portrait" : "landscape")}.png";
                var image = ImageCacheTools.GetImage(Path.Combine(ThumbnailFolder, cacheFileName));
                if (image == null)
                {
                    image = new MemoryStream();
                    using (var thumbnail = new Thumbnail().GetThumbnail(GetFilePath(attachment), size, portrait))
                    {
                        thumbnail.Save(image, ImageFormat.Png);
                    }

                    image.Position = 0;
                    ImageCacheTools.CacheImage(ThumbnailFolder, cacheFileName, image);
                    image.Position = 0;
                }

                return OperationResult<Stream>.Succeeded(image);
            });
        }

        /// <summary>
        /// Stores the file as a new attachment of the parent and links it, if the user may add links there (for
        /// the owner group given).
        /// </summary>
        protected OperationResult<(TLink, ts_DataAttachment)> AddAttachmentAndAttachmentLink(int attachmentParentId, ts_DataUser user, string fileName,
            Stream stream, int? attachmentOwnerId = null)
        {
            return Try(() =>
            {
                var attachmentParent = GetAttachmentParent(attachmentParentId);
                var permission = attachmentParent == null ? ParentNotFound(attachmentParentId) : CanWriteAttachmentLinks(attachmentParent, user, attachmentOwnerId);
                if (!permission.Success)
                {
                    return OperationResult<(TLink, ts_DataAttachment)>.Failed(permission.Message);
                }

                var attachment = ts_evt.DataCache.GetDataNew<ts_DataAttachment_C, ts_DataAttachment>();
                attachment.AttachmentName = fileName;
                attachment.CreateAt = DateTime.Now;
                attachment.Save();
                try
                {
                    WriteFile(attachment, fileName, stream);
                    var attachmentLink = CreateNewAttachmentLink(attachmentParent, attachment.AttachmentId, attachmentOwnerId);
                    Save(attachmentLink);
                    return OperationResult<(TLink, ts_DataAttachment)>.Succeeded((attachmentLink, attachment));
                }
                catch
                {
                    File.Delete(GetFilePath(attachment));
                    attachment.Delete();
                    throw;
                }
            });
        }

        /// <summary>
        /// Changes the attachment and its link through the update method, if the user may change the link (for
        /// the owner group given, else for the current one).
        /// </summary>
        protected OperationResult<(TLink, ts_DataAttachment)> UpdateAttachmentAndAttachmentLink(int attachmentLinkId, ts_DataUser user,
            Action<ts_DataAttachment, TLink> updateMethod, int? newAttachmentLinkOwnerId = null)
        {
            return Try(() =>
            {
                var result = LoadAttachment(attachmentLinkId, user, true, newAttachmentLinkOwnerId);
                if (result.Success)
                {
                    var (attachmentLink, attachment) = result.ReturnValue;
                    updateMethod(attachment, attachmentLink);
                    attachment.LastModified = DateTime.Now;
                    attachment.Save();
                    Save(attachmentLink);
                }

                return result;
            });
        }

        /// <summary>
        /// Replaces the attachment's content by the file; the attachment keeps its id.
        /// </summary>
        protected OperationResult<(TLink, ts_DataAttachment)> UpdateAttachmentData(int attachmentLinkId, ts_DataUser user, string fileName, Stream stream)
        {
            return Try(() =>
            {
                var result = LoadAttachment(attachmentLinkId, user, true, null);
                if (result.Success)
                {
                    WriteFile(result.ReturnValue.Item2, fileName, stream);
                }

                return result;
            });
        }

        /// <summary>
        /// Deletes the link, the attachment and its file, if the user may.
        /// </summary>
        protected OperationResult DeleteAttachmentAndAttachmentLink(int attachmentLinkId, ts_DataUser user)
        {
            return Try<OperationResult>(() =>
            {
                var result = LoadAttachment(attachmentLinkId, user, true, null);
                if (result.Success)
                {
                    Delete(result.ReturnValue);
                }

                return result;
            });
        }

        /// <summary>
        /// Deletes all links of the parent with their attachments and files, if the user may delete each.
        /// </summary>
        protected OperationResult DeleteAllAttachments(int attachmentParentId, ts_DataUser user)
        {
            return Try(() =>
            {
                var attachmentParent = GetAttachmentParent(attachmentParentId);
                if (attachmentParent == null)
                {
                    return ParentNotFound(attachmentParentId);
                }

                var attachments = GetAttachments(GetAttachmentLinks(attachmentParent, user));
                var permission = CheckPermission(true, attachmentParent, attachments.Select(a => a.Item1), user, null);
                if (permission.Success)
                {
                    attachments.ForEach(Delete);
                }

                return permission;
            });
        }

        /// <summary>
        /// Whether the parent has attachments, whoever asks.
        /// </summary>
        protected OperationResult<bool> AttachmentParentHasAttachments(int attachmentParentId)
        {
            return Try(() =>
            {
                var attachmentParent = GetAttachmentParent(attachmentParentId);
                return attachmentParent == null
                    ? OperationResult<bool>.Failed(ParentNotFound(attachmentParentId).Message)
                    : OperationResult<bool>.Succeeded(GetAttachments(GetAttachmentLinks(attachmentParent, null)).Any());
            });
        }

        private string StorageFolder => Path.Combine(m_settingsService.AttachmentStorageRoot, AttachmentStorageCategory);

        private string ThumbnailFolder => Path.Combine(StorageFolder, "Thumbnails");

        private string GetFilePath(ts_DataAttachment attachment) => Path.Combine(StorageFolder, attachment.AttachmentId.ToString());

        private static OperationResult ParentNotFound(int attachmentParentId) => OperationResult.Failed($"Attachment parent {attachmentParentId} not found.");

        /// <summary>
        /// The link and its attachment, if the user may read them or, to write, change them.
        /// </summary>
        private OperationResult<(TLink, ts_DataAttachment)> LoadAttachment(int attachmentLinkId, ts_DataUser user, bool write, int? newAttachmentLinkOwnerId,
            Func<TLink, bool> filter = null)
        {
            var attachmentLink = ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<TLinkCollection, TLink>(attachmentLinkId);
            var linkAndAttachment = attachmentLink == null || filter?.Invoke(attachmentLink) == false ? default : GetAttachments(new[] { attachmentLink }).FirstOrDefault();
            var attachmentParent = linkAndAttachment.Item1 == null ? null : GetAttachmentParent(attachmentLink);
            var permission = attachmentParent == null
                ? OperationResult.Failed($"Attachment {attachmentLinkId} not found.")
                : CheckPermission(write, attachmentParent, new[] { attachmentLink }, user, newAttachmentLinkOwnerId);
            return permission.Success
                ? OperationResult<(TLink, ts_DataAttachment)>.Succeeded(linkAndAttachment)
                : OperationResult<(TLink, ts_DataAttachment)>.Failed(permission.Message);
        }

        /// <summary>
        /// The first of the parent's and the links' checks that fails, or success. A link is written under its
        /// current owner group, and under the new one when one is given.
        /// </summary>
        private OperationResult CheckPermission(bool write, TParent attachmentParent, IEnumerable<TLink> attachmentLinks, ts_DataUser user,
            int? newAttachmentLinkOwnerId)
        {
            var checks = new[] { write ? CanWriteAttachmentLinks(attachmentParent, user, newAttachmentLinkOwnerId) : CanReadAttachmentLinks(attachmentParent, user) }
                .Concat(attachmentLinks.SelectMany(link => write
                    ? new[] { null, newAttachmentLinkOwnerId }.Distinct().Select(ownerId => CanWriteAttachmentLink(link, user, ownerId))
                    : new[] { CanReadAttachmentLink(link, user) }));
            return checks.FirstOrDefault(check => !check.Success) ?? OperationResult.Succeeded();
        }

        /// <summary>
        /// The links with their attachments; links without one are left out.
        /// </summary>
        private List<(TLink, ts_DataAttachment)> GetAttachments(IEnumerable<TLink> attachmentLinks)
        {
            var links = attachmentLinks.ToList();
            var attachments = new ts_DataAttachment_C(ts_evt.aktConnection, links.Select(GetAttachmentId)).PrimaryKeyDataDictionary;
            return links.Where(link => attachments.ContainsKey(GetAttachmentId(link))).Select(link => (link, attachments[GetAttachmentId(link)])).ToList();
        }

        private List<(TLink, ts_DataAttachment)> GetReadableAttachments(IEnumerable<TLink> attachmentLinks, ts_DataUser user, Func<TLink, bool> filter)
        {
            return GetAttachments(attachmentLinks.Where(link => (filter == null || filter(link)) && CanReadAttachmentLink(link, user).Success));
        }

        private static void Save(TLink attachmentLink)
        {
            attachmentLink.LastModified = DateTime.Now;
            if (attachmentLink.IsNew)
            {
                attachmentLink.CreateAt = attachmentLink.LastModified;
            }

            attachmentLink.Save();
        }

        /// <summary>
        /// Writes the file as the attachment's content (replacing what was there) and saves the attachment.
        /// </summary>
        private void WriteFile(ts_DataAttachment attachment, string fileName, Stream stream)
        {
            var path = GetFilePath(attachment);
            Directory.CreateDirectory(StorageFolder);
            using (var file = File.Create(path + ".new"))
            {
                stream.CopyTo(file);
                attachment.FileLength = file.Length;
            }

            File.Delete(path);
            File.Move(path + ".new", path);
            DeleteThumbnails(attachment);
            attachment.OriginalFileName = fileName;
            attachment.AttachmentType = ts_DataAttachment.GetAttachmentType(fileName);
            attachment.LastModified = DateTime.Now;
            attachment.Save();
        }

        private void Delete((TLink, ts_DataAttachment) linkAndAttachment)
        {
            var (attachmentLink, attachment) = linkAndAttachment;
            if (AttachmentLinkIsAttachmentParent)
            {
                var attachmentParent = GetAttachmentParent(attachmentLink);
                RemoveAttachmentFromParent(attachmentParent, attachment);
                attachmentParent.Save();
            }
            else
            {
                attachmentLink.Delete();
            }

            attachment.Delete();
            File.Delete(GetFilePath(attachment));
            DeleteThumbnails(attachment);
        }

        private void DeleteThumbnails(ts_DataAttachment attachment)
        {
            if (Directory.Exists(ThumbnailFolder))
            {
                Array.ForEach(Directory.GetFiles(ThumbnailFolder, attachment.AttachmentId + "_*"), File.Delete);
            }
        }

        private T Try<T>(Func<T> operation) where T : OperationResult, new()
        {
            try
            {
                return operation();
            }
            catch (Exception ex)
            {
                m_log.Error(ex.Message, ex);
                return new T { Message = ex.Message, Error = ex };
            }
        }
    }
}
