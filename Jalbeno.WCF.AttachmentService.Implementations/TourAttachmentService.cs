/*
 * Exposes tour attachments as a WCF service. Every operation runs the same steps: call
 * Jalbenov4Utilities.Initialize, resolve the calling user, and return a failed response with
 * "Unknown User." if that fails. Otherwise it hands the work to a generic AttachmentService base
 * method and maps that method's result into the contract response. The base class calls back into
 * the overrides below to find tours, list or create tour attachment link rows, and check read and
 * write rights. Results pair a tour link row with its attachment record, and GetTourAttachment
 * flattens each pair into a TourAttachment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using Jalbeno.Core.Settings;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Security;
using Jalbeno.DataClasses.Tours;
using Jalbeno.Framework;
using Jalbeno.Framework.Annotations;
using Jalbeno.Framework.Tools;
using Jalbeno.WCF.AttachmentService.Contracts.DataContracts;
using Jalbeno.WCF.AttachmentService.Contracts.MessageContracts;
using Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts;
using Jalbeno.WCF.Common;
using ts_DataTour = Jalbeno.DataClasses.Tours.ts_DataTour;
using ts_DataTour_C = Jalbeno.DataClasses.Tours.ts_DataTour_C;
using ts_DataTourAttachment = Jalbeno.DataClasses.Tours.ts_DataTourAttachment;
using ts_DataTourAttachment_C = Jalbeno.DataClasses.Tours.ts_DataTourAttachment_C;

namespace Jalbeno.WCF.AttachmentService.Implementations
{
    /// <summary>
    /// PerCall gives every request a new instance, so fields and base-class state are never shared
    /// between calls. ASP.NET compatibility is required, so WCF refuses to activate the service in
    /// a host that does not enable it.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
    [VerifyDatabaseIdentifier]
    public class TourAttachmentService : AttachmentService<ts_DataTour, ts_DataTourAttachment, ts_DataTourAttachment_C>, ITourAttachmentService
    {
        private readonly global::Common.Logging.ILog m_log;

        public TourAttachmentService(ISettingsService settingsService, global::Common.Logging.ILog log) : base(settingsService, log)
        {
            m_log = log;
        }

        public GetTourAttachmentResponse GetTourAttachment(GetTourAttachmentRequest request)
        {
            // Runs first in every operation here, before the user lookup and any ts_evt or data
            // cache access.
            Jalbenov4Utilities.Initialize();
            // Base-class lookup of the caller; its ReturnValue is the ts_DataUser passed to every
            // later base call.
            var authenticatedUserResult = GetAuthenticatedUser();
            if (!authenticatedUserResult.Success)
            {
                return new GetTourAttachmentResponse
                {
                    Success = false,
                    Message = "Unknown User."
                };
            }

            // Loads the link row and its attachment record for this user. On failure, the base
            // method's own message is returned to the caller unchanged.
            var getAttachmentResult = GetAttachmentAndAttachmentLink(request.TourAttachmentId, authenticatedUserResult.ReturnValue);
            if (!getAttachmentResult.Success)
            {
                return new GetTourAttachmentResponse
                {
                    Success = false,
                    Message = getAttachmentResult.Message,
                };
            }
            
            // ReturnValue is a (link, attachment) tuple, which the tuple overload of
            // GetTourAttachment converts.
            return new GetTourAttachmentResponse
            {
                TourAttachment = GetTourAttachment(getAttachmentResult.ReturnValue),
                Success = true
            };
        }

        public GetTourAttachmentsResponse GetTourAttachments(GetTourAttachmentsRequest request)
        {
            Jalbenov4Utilities.Initialize();
            var authenticatedUserResult = GetAuthenticatedUser();
            if (!authenticatedUserResult.Success)
            {
                return new GetTourAttachmentsResponse
                {
                    Success = false,
                    Message = "Unknown User."
                };
            }

            // Gathers every link and attachment pair of the tour. Each pair is mapped through the
            // tuple overload, so a tour with no attachments yields an empty array rather than
            // null.
            var getAttachmentsResult = GetParentsAttachmentsAndAttachmentLinks(request.TourId, authenticatedUserResult.ReturnValue);
            if (!getAttachmentsResult.Success)
            {
                return new GetTourAttachmentsResponse
                {
                    Success = false,
                    Message = getAttachmentsResult.Message,
                };
            }

            return new GetTourAttachmentsResponse
            {
                TourAttachments = getAttachmentsResult.ReturnValue.Select(GetTourAttachment).ToArray(),
                Success = true
            };
        }

        public GetTourAttachmentDataResponse GetTourAttachmentData(GetTourAttachmentDataRequest request)
        {
            Jalbenov4Utilities.Initialize();
            var authenticatedUserResult = GetAuthenticatedUser();
            if (!authenticatedUserResult.Success)
            {
                // Even failed responses carry an empty MemoryStream, so the streamed message body
                // always has a stream to write.
                return new GetTourAttachmentDataResponse
                {
                    Success = false,
                    Message = "Unknown User.",
                    Stream = new MemoryStream()
                };
            }

            // RangeFrom and RangeTo are passed through unchanged, so the base method can return
            // only part of the stored data.
            var getAttachmentDataResult = GetAttachmentData(request.TourAttachmentId, authenticatedUserResult.ReturnValue, request.RangeFrom, request.RangeTo);
            if (!getAttachmentDataResult.Success)
            {
                return new GetTourAttachmentDataResponse
                {
                    Success = false,
                    Message = getAttachmentDataResult.Message,
                    Stream = new MemoryStream()
                };
            }

            return new GetTourAttachmentDataResponse
            {
                Success = true,
                Stream = getAttachmentDataResult.ReturnValue
            };
        }

        public AddTourAttachmentResponse AddTourAttachment(AddTourAttachmentRequest request)
        {
            Jalbenov4Utilities.Initialize();
            var authenticatedUserResult = GetAuthenticatedUser();
            if (!authenticatedUserResult.Success)
            {
                return new AddTourAttachmentResponse
                {
                    Success = false,
                    Message = "Unknown User."
                };
            }

            // Stores the uploaded stream under FileName and links it to the tour. On failure, the
            // base message is dropped and a fixed "AddAttachment Failed" is returned instead.
            var addAttachmentResult = AddAttachmentAndAttachmentLink(request.TourId, authenticatedUserResult.ReturnValue, request.FileName, request.Stream);
            if (!addAttachmentResult.Success)
            {
                return new AddTourAttachmentResponse
                {
                    Success = false,
                    Message = "AddAttachment Failed",
                };
            }

            return new AddTourAttachmentResponse
            {
                Success = true,
                TourAttachment = GetTourAttachment(addAttachmentResult.ReturnValue)
            };
        }

        public DeleteTourAttachmentResponse DeleteTourAttachment(DeleteTourAttachmentRequest request)
        {
            Jalbenov4Utilities.Initialize();
            var authenticatedUserResult = GetAuthenticatedUser();
            if (!authenticatedUserResult.Success)
            {
                return new DeleteTourAttachmentResponse
                {
                    Success = false,
                    Message = "Unknown User."
                };
            }

            // Removes both the link row and the attachment it points to; the base method's failure
            // message is passed back as is.
            var delAttachmentResult = DeleteAttachmentAndAttachmentLink(request.TourAttachmentId, authenticatedUserResult.ReturnValue);
            if (!delAttachmentResult.Success)
            {
                return new DeleteTourAttachmentResponse
                {
                    Success = false,
                    Message = delAttachmentResult.Message,
                };
            }

            return new DeleteTourAttachmentResponse
            {
                Success = true
            };
        }

        public UpdateTourAttachmentResponse UpdateTourAttachment(UpdateTourAttachmentRequest request)
        {
            Jalbenov4Utilities.Initialize();
            var authenticatedUserResult = GetAuthenticatedUser();
            if (!authenticatedUserResult.Success)
            {
                return new UpdateTourAttachmentResponse
                {
                    Success = false,
                    Message = "Unknown User."
                };
            }

            // The base method locates the pair by id and gives both records to this callback. The
            // name goes on the attachment record, while the note and sort order go on the
            // tour-specific link row.
            var updateAttachmentResult = UpdateAttachmentAndAttachmentLink(request.TourAttachment.TourAttachmentId,
                authenticatedUserResult.ReturnValue, (attachment, attachmentLink) =>
                {
                    attachment.AttachmentName = request.TourAttachment.Name;
                    attachmentLink.Note = request.TourAttachment.Note;
                    attachmentLink.Sort = request.TourAttachment.Sort;
                });
            if (!updateAttachmentResult.Success)
            {
                return new UpdateTourAttachmentResponse
                {
                    Success = false,
                    Message = updateAttachmentResult.Message,
                };
            }

            return new UpdateTourAttachmentResponse
            {
                Success = true,
                TourAttachment = GetTourAttachment(updateAttachmentResult.ReturnValue),
            };
        }

        public UpdateTourAttachmentDataResponse UpdateTourAttachmentData(UpdateTourAttachmentDataRequest request)
        {
            Jalbenov4Utilities.Initialize();
            var authenticatedUserResult = GetAuthenticatedUser();
            if (!authenticatedUserResult.Success)
            {
                return new UpdateTourAttachmentDataResponse
                {
                    Success = false,
                    Message = "Unknown User."
                };
            }

            // Replaces the stored content and file name of an existing attachment; the response
            // reflects the pair the base method returns afterwards.
            var updateAttachmentResult = UpdateAttachmentData(request.TourAttachmentId, authenticatedUserResult.ReturnValue, request.FileName, request.Stream);
            if (!updateAttachmentResult.Success)
            {
                return new UpdateTourAttachmentDataResponse
                {
                    Success = false,
                    Message = updateAttachmentResult.Message,
                };
            }

            return new UpdateTourAttachmentDataResponse
            {
                Success = true,
                TourAttachment = GetTourAttachment(updateAttachmentResult.ReturnValue)
            };
        }

        public HasTourAttachmentsResponse HasTourAttachments(HasTourAttachmentsRequest request)
        {
            Jalbenov4Utilities.Initialize();
            var authenticatedUserResult = GetAuthenticatedUser();
            if (!authenticatedUserResult.Success)
            {
                return new HasTourAttachmentsResponse
                {
                    Success = false,
                    Message = "Unknown User."
                };
            }

            // Only the tour id is passed here, so the user lookup above gates the call but plays
            // no part in the check itself.
            var hasAttachmentsResult = AttachmentParentHasAttachments(request.TourId);
            if (!hasAttachmentsResult.Success)
            {
                return new HasTourAttachmentsResponse
                {
                    Success = false,
                    Message = hasAttachmentsResult.Message
                };
            }

            return new HasTourAttachmentsResponse
            {
                Success = true,
                HasAttachments = hasAttachmentsResult.ReturnValue
            };
        }

        /// <summary>
        /// Fixed category name supplied to the base class for every tour attachment.
        /// </summary>
        protected override string AttachmentStorageCategory => "TourAttachments";
        
        /// <summary>
        /// Builds a new, unsaved link row from the data cache and points it at the attachment and
        /// the tour. Note is cleared explicitly, attachmentOwnerId is ignored, and Sort keeps
        /// whatever value the new object starts with.
        /// </summary>
        protected override ts_DataTourAttachment CreateNewAttachmentLink(ts_DataTour attachmentParent, int attachmentId, int? attachmentOwnerId)
        {
            var attachmentLink = ts_evt.DataCache.GetDataNew<ts_DataTourAttachment_C, ts_DataTourAttachment>();
            attachmentLink.AttachmentId = attachmentId;
            attachmentLink.Note = null;
            attachmentLink.TourId = attachmentParent.TourId;
            return attachmentLink;
        }

        /// <summary>
        /// Always succeeds, so any authenticated user passes the read check for any tour.
        /// </summary>
        protected override OperationResult CanReadAttachmentLinks(ts_DataTour attachmentParent, ts_DataUser user)
        {
            return OperationResult.Succeeded();
        }
        
        /// <summary>
        /// Resolves the link's tour through a ts_DataTour_C query on ts_evt.aktConnection and takes
        /// its first row, giving null when the tour row is absent.
        /// </summary>
        [CanBeNull]
        protected override ts_DataTour GetAttachmentParent(ts_DataTourAttachment attachmentLink)
        {
            return new ts_DataTour_C(ts_evt.aktConnection, attachmentLink.TourId).FirstOrDefault();
        }
        /// <summary>
        /// Always succeeds, so any authenticated user passes the write check, whatever owner id is
        /// requested.
        /// </summary>
        protected override OperationResult CanWriteAttachmentLinks(ts_DataTour attachmentParent, ts_DataUser user, int? newAttachmentLinkOwnerId)
        {
            return OperationResult.Succeeded();
        }
        /// <summary>
        /// The link row carries the attachment id directly, so no extra lookup is needed.
        /// </summary>
        protected override int GetAttachmentId(ts_DataTourAttachment attachmentLink)
        {
            return attachmentLink.AttachmentId;
        }

        /// <summary>
        /// Reads the tour by primary key from ts_evt.DataCache, unlike the link-based overload
        /// above, which queries the connection.
        /// </summary>
        protected override ts_DataTour GetAttachmentParent(int attachmentParentId)
        {
            return ts_evt.DataCache.GetDataByPrimaryKey<ts_DataTour_C, ts_DataTour>(attachmentParentId);
        }

        /// <summary>
        /// Runs as an iterator, so each cache lookup happens only when the caller enumerates that
        /// position. Results come back in the order of the input ids, duplicates included.
        /// </summary>
        protected override IEnumerable<ts_DataTour> GetAttachmentParents(int[] attachmentParentIds)
        {
            foreach (var attachmentParentId in attachmentParentIds)
            {
                yield return ts_evt.DataCache.GetDataByPrimaryKey<ts_DataTour_C, ts_DataTour>(attachmentParentId);
            }
        }

        /// <summary>
        /// Builds the collection from the tour alone; user is not consulted, so every link of the
        /// tour is returned.
        /// </summary>
        protected override IEnumerable<ts_DataTourAttachment> GetAttachmentLinks(ts_DataTour attachmentParent, ts_DataUser user)
        {
            return new ts_DataTourAttachment_C(ts_evt.aktConnection, attachmentParent);
        }

        /// <summary>
        /// Tuple overload, so the method group can be passed straight to Select over the base
        /// method's (link, attachment) results.
        /// </summary>
        private static TourAttachment GetTourAttachment((ts_DataTourAttachment, ts_DataAttachment) tuple)
        {
            return GetTourAttachment(tuple.Item1, tuple.Item2);
        }

        /// <summary>
        /// Merges the two records into one contract object. Name, length and original file name
        /// come from the attachment; ids, note and sort come from the link. CreatedOn is
        /// ts_DateTime.Min of the two creation times, and LastModifiedOn is ts_DateTime.Max of the
        /// two modification times, so an edit to either record shows up.
        /// </summary>
        private static TourAttachment GetTourAttachment(ts_DataTourAttachment tourAttachment, ts_DataAttachment attachment)
        {
            return new TourAttachment
            {
                TourId = tourAttachment.TourId,
                Name = attachment.AttachmentName,
                TourAttachmentId = tourAttachment.TourAttachmentId,
                CreatedOn = ts_DateTime.Min(attachment.CreateAt, tourAttachment.CreateAt),
                LastModifiedOn = ts_DateTime.Max(attachment.LastModified, tourAttachment.LastModified),
                FileLength = attachment.FileLength,
                Note = tourAttachment.Note,
                Sort = tourAttachment.Sort,
                OriginalFileName = attachment.OriginalFileName
            };
        }
        
        /// <summary>
        /// WCF calls a public static Configure(ServiceConfiguration) on the service class by
        /// convention when building the host. Here it applies the shared HTTP setup for
        /// ITourAttachmentService using the common settings.
        /// </summary>
        public static void Configure(ServiceConfiguration config)
        {
            WCF.Common.Configuration.ConfigureServiceForHttp<WCF.AttachmentService.Contracts.ServiceContracts.ITourAttachmentService>(
                config,
                Jalbeno.WCF.Common.Properties.Settings.Default);
        }
    }
}
