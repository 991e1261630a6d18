/*
 * Exposes instrument attachment operations as a per-call WCF service: get, list, read data, add,
 * update, update data, delete one, delete all, and check for attachments. Every operation follows
 * the same sequence. It calls Jalbenov4Utilities.Initialize, checks the caller with
 * GetAuthenticatedUser, and then hands the ids and the user to an inherited
 * ResourceObjectAttachmentService helper. Each failure is turned into a response with Success
 * false and a message. On success, the helper's pair of link and attachment records is mapped into
 * the InstrumentAttachment data contract by the private GetInstrumentAttachment overloads.
 */
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using Common.Logging;
using Jalbeno.Core.Settings;
using Jalbeno.Framework;
using Jalbeno.Framework.Tools;
using Jalbeno.WCF.AttachmentService.Contracts;
using Jalbeno.WCF.AttachmentService.Contracts.DataContracts;
using Jalbeno.WCF.AttachmentService.Contracts.MessageContracts;
using Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts;
using Jalbeno.WCF.Common;
using Jalbeno.DataClasses.Dispo;
using Jalbeno.DataClasses.Global;

namespace Jalbeno.WCF.AttachmentService.Implementations
{
    /// <summary>
    /// PerCall gives each request a fresh instance, so no instance state carries from one call to
    /// the next. Because of the Required compatibility mode, the host must run with ASP.NET
    /// compatibility enabled or the service will not activate.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
    [VerifyDatabaseIdentifier]
    public class InstrumentAttachmentService: ResourceObjectAttachmentService, IInstrumentAttachmentService
    {
        /// <summary>
        /// This is the same logger instance that the constructor also passes to the base class.
        /// </summary>
        private readonly ILog m_log;

        /// <summary>
        /// Both dependencies are forwarded to ResourceObjectAttachmentService, which performs the
        /// storage and rights checks that every operation below relies on.
        /// </summary>
        public InstrumentAttachmentService(ISettingsService settingsService, ILog log): base(settingsService, log)
        {
            m_log = log;
        }

        /// <summary>
        /// This returns the metadata of a single attachment, selected by its
        /// InstrumentAttachmentId; the file content is not included, because that is served
        /// separately by GetInstrumentAttachmentData.
        /// </summary>
        public GetInstrumentAttachmentResponse GetInstrumentAttachment(GetInstrumentAttachmentRequest request)
        {
            // Every operation makes this call first, before authentication or any base helper
            // runs.
            Jalbenov4Utilities.Initialize();

            // Get the authentication as the security and verification is not dependant upon the attachment type.
            var authenticatedUser = GetAuthenticatedUser();

            // An unauthenticated caller gets back a fixed "Unknown User." message and never
            // reaches the base helpers, so no lookup takes place.
            if (!authenticatedUser.Success)
            {
                return new GetInstrumentAttachmentResponse
                {
                    Success = false,
                    Message = "Unknown User."
                };
            }

            // Make sure the Parent exists and that the user has rights
            var result = GetAttachmentAndAttachmentLink(request.InstrumentAttachmentId, authenticatedUser.ReturnValue, false);

            // The helper's own message is passed through unchanged, so the caller sees the reason
            // the helper gave for the lookup or rights failure.
            if (!result.Success)
            {
                return new GetInstrumentAttachmentResponse
                {
                    Success = false,
                    Message = result.Message
                };
            }

            // In this call, result.ReturnValue is the pair of link and attachment records, so it
            // resolves to the tuple overload of GetInstrumentAttachment.
            return new GetInstrumentAttachmentResponse
            {
                InstrumentAttachment = GetInstrumentAttachment(result.ReturnValue),
                Success = true
            };
        }

        /// <summary>
        /// This lists all attachments of one instrument. Unlike the single-item calls, it is
        /// addressed by the parent InstrumentId rather than by an attachment id.
        /// </summary>
        public GetInstrumentAttachmentsResponse GetInstrumentAttachments(GetInstrumentAttachmentsRequest request)
        {
            Jalbenov4Utilities.Initialize();

            // All instrument Attachments take a three step approach:
            // 1) Verify that the user is authenticated.
            // 2) Verify the Parent exists and that the user has rights.
            // 3) Perform operation

            // Step 1: Authentication
            var authenticatedUser = GetAuthenticatedUser();
            if (!authenticatedUser.Success)
            {
                return new GetInstrumentAttachmentsResponse
                {
                    Success = false,
                    Message = "Unknown User."
                };
            }

            // Step 2 and step 3 are combined in this one helper call, which checks the parent and
            // the user and then returns the records for every attachment of the instrument.
            var result = GetParentsAttachmentsAndAttachmentLinks(request.InstrumentId, authenticatedUser.ReturnValue);

            if (!result.Success)
            {
                return new GetInstrumentAttachmentsResponse
                {
                    Success = false,
                    Message = result.Message
                };
            }

            // The method group resolves to the tuple overload, so each pair is mapped one by one;
            // an instrument without attachments produces an empty array.
            return new GetInstrumentAttachmentsResponse
            {
                InstrumentAttachments = result.ReturnValue.Select(GetInstrumentAttachment).ToArray(),
                Success = true
            };
        }

        /// <summary>
        /// This returns the raw content of one attachment as a stream, which is what a streamed
        /// message contract carries.
        /// </summary>
        public GetInstrumentAttachmentDataResponse GetInstrumentAttachmentData(GetInstrumentAttachmentDataRequest request)
        {
            Jalbenov4Utilities.Initialize();

            // Get the authentication as the security and verification is not dependant upon the attachment type.
            var authenticatedUser = GetAuthenticatedUser();

            if (!authenticatedUser.Success)
            {
                // Even failure responses carry an empty MemoryStream, so the Stream property is
                // never null for the caller, whatever the outcome.
                return new GetInstrumentAttachmentDataResponse
                {
                    Success = false,
                    Message = "Unknown User.",
                    Stream = new MemoryStream()
                };
            }

            var result = GetAttachmentData(request.InstrumentAttachmentId, authenticatedUser.ReturnValue);

            if (!result.Success)
            {
                return new GetInstrumentAttachmentDataResponse
                {
                    Success = false,
                    Message = result.Message,
                    Stream = new MemoryStream()
                };
            }

            // The stream from the base helper is put into the response as it is, and no copy of
            // the data is made.
            return new GetInstrumentAttachmentDataResponse
            {
                Success = true,
                Stream = result.ReturnValue
            };
        }

        /// <summary>
        /// This creates an attachment under the instrument. The upload is taken from
        /// request.FileName and request.Stream and stored through the base helper.
        /// </summary>
        public AddInstrumentAttachmentResponse AddInstrumentAttachment(AddInstrumentAttachmentRequest request)
        {
            Jalbenov4Utilities.Initialize();

            // All instrument Attachments take a three step approach:
            // 1) Verify that the user is authenticated.
            // 2) Verify the Parent exists and that the user has rights.
            // 3) Perform operation

            // Step 1: Authentication
            var authenticatedUser = GetAuthenticatedUser();
            if (!authenticatedUser.Success)
            {
                return new AddInstrumentAttachmentResponse
                {
                    Success = false,
                    Message = "Unknown User."
                };
            }

            // InstrumentId identifies the parent that the new link belongs to, and the file name
            // and stream are passed on without change.
            var result = AddAttachmentAndAttachmentLink(request.InstrumentId, authenticatedUser.ReturnValue, request.FileName, request.Stream);

            if (!result.Success)
            {
                // In this method only, the failure reply uses a fixed text and does not pass on
                // result.Message.
                return new AddInstrumentAttachmentResponse
                {
                    Success = false,
                    Message = "AddAttachment Failed"
                };
            }

            // The pair returned after a successful add is mapped in the same way as a get, so the
            // caller receives the new attachment's id and metadata.
            return new AddInstrumentAttachmentResponse()
            {
                Success = true,
                InstrumentAttachment = GetInstrumentAttachment(result.ReturnValue)
            };
        }

        /// <summary>
        /// This removes one attachment, addressed by InstrumentAttachmentId, through the base
        /// helper that handles both the attachment and its link.
        /// </summary>
        public DeleteInstrumentAttachmentResponse DeleteInstrumentAttachment(DeleteInstrumentAttachmentRequest request)
        {
            Jalbenov4Utilities.Initialize();

            // All Attachments take a three step approach:
            // 1) Verify that the user is authenticated.
            // 2) Verify the Parent exists and that the user has rights.
            // 3) Perform operation

            // Step 1: Authentication
            var authenticatedUser = GetAuthenticatedUser();
            if (!authenticatedUser.Success)
            {
                return new DeleteInstrumentAttachmentResponse
                {
                    Success = false,
                    Message = "Unknown User."
                };
            }

            var result = DeleteAttachmentAndAttachmentLink(request.InstrumentAttachmentId, authenticatedUser.ReturnValue);

            if (!result.Success)
            {
                return new DeleteInstrumentAttachmentResponse
                {
                    Success = false,
                    Message = result.Message
                };
            }

            return new DeleteInstrumentAttachmentResponse()
            {
                Success = true
            };
        }

        /// <summary>
        /// This removes every attachment of an instrument, addressed by InstrumentId instead of by
        /// an individual attachment id.
        /// </summary>
        public DeleteInstrumentAttachmentsResponse DeleteInstrumentAttachments(DeleteInstrumentAttachmentsRequest request)
        {
            Jalbenov4Utilities.Initialize();

            // All Attachments take a three step approach:
            // 1) Verify that the user is authenticated.
            // 2) Verify the Parent exists and that the user has rights.
            // 3) Perform operation

            // Step 1: Authentication
            var authenticatedUser = GetAuthenticatedUser();
            if (!authenticatedUser.Success)
            {
                return new DeleteInstrumentAttachmentsResponse
                {
                    Success = false,
                    Message = "Unknown User."
                };
            }


            // Both the rights check and the bulk removal take place inside DeleteAllAttachments;
            // the response only reports success or the message the helper gave.
            var result = DeleteAllAttachments(request.InstrumentId, authenticatedUser.ReturnValue);

            if (!result.Success)
            {
                return new DeleteInstrumentAttachmentsResponse
                {
                    Success = false,
                    Message = result.Message
                };
            }

            return new DeleteInstrumentAttachmentsResponse()
            {
                Success = true
            };
        }

        /// <summary>
        /// This changes the metadata only, which is the name and the note. The file content is
        /// replaced by UpdateInstrumentAttachmentData instead.
        /// </summary>
        public UpdateInstrumentAttachmentResponse UpdateInstrumentAttachment(UpdateInstrumentAttachmentRequest request)
        {
            Jalbenov4Utilities.Initialize();

            // Get the authentication as the security and verification is not dependant upon the attachment type.
            var authenticatedUser = GetAuthenticatedUser();

            if (!authenticatedUser.Success)
            {
                return new UpdateInstrumentAttachmentResponse
                {
                    Success = false,
                    Message = "Unknown User."
                };
            }
            // request.InstrumentAttachment must not be null, because its id chooses the record.
            // The lambda is given the loaded attachment and link records and sets fields on them;
            // the base helper then does whatever happens after the callback.
            var result = UpdateAttachmentAndAttachmentLink(request.InstrumentAttachment.InstrumentAttachmentId, authenticatedUser.ReturnValue, (attachment, attachmentLink) =>
            {
                attachment.AttachmentName = request.InstrumentAttachment.Name;
                attachmentLink.Note = request.InstrumentAttachment.Note;
            });

            if (!result.Success)
            {
                return new UpdateInstrumentAttachmentResponse
                {
                    Success = false,
                    Message = result.Message
                };
            }

            return new UpdateInstrumentAttachmentResponse
            {
                Success = true,
                InstrumentAttachment = GetInstrumentAttachment(result.ReturnValue)
            };
        }

        /// <summary>
        /// This replaces the stored file of an existing attachment, taking the new content from
        /// request.FileName and request.Stream, and returns the updated metadata.
        /// </summary>
        public UpdateInstrumentAttachmentDataResponse UpdateInstrumentAttachmentData(UpdateInstrumentAttachmentDataRequest request)
        {
            Jalbenov4Utilities.Initialize();

            // Get the authentication as the security and verification is not dependant upon the attachment type.
            var authenticatedUser = GetAuthenticatedUser();

            if (!authenticatedUser.Success)
            {
                return new UpdateInstrumentAttachmentDataResponse
                {
                    Success = false,
                    Message = "Unknown User."
                };
            }

            var result = UpdateAttachmentData(request.InstrumentAttachmentId, authenticatedUser.ReturnValue, request.FileName, request.Stream);

            if (!result.Success)
            {
                return new UpdateInstrumentAttachmentDataResponse
                {
                    Success = false,
                    Message = result.Message
                };
            }

            return new UpdateInstrumentAttachmentDataResponse
            {
                Success = true,
                InstrumentAttachment = GetInstrumentAttachment(result.ReturnValue)
            };
        }

        /// <summary>
        /// This reports whether the instrument has any attachments, without loading any of them.
        /// </summary>
        public HasInstrumentAttachmentsResponse HasInstrumentAttachments(HasInstrumentAttachmentsRequest request)
        {
            Jalbenov4Utilities.Initialize();

            // Get the authentication as the security and verification is not dependant upon the attachment type.
            var authenticatedUser = GetAuthenticatedUser();

            if (!authenticatedUser.Success)
            {
                return new HasInstrumentAttachmentsResponse
                {
                    Success = false,
                    Message = "Unknown User."
                };
            }

            // The check receives only the instrument id, so the authentication step above is what
            // controls access to this call.
            var result = AttachmentParentHasAttachments(request.InstrumentId);

            if (!result.Success)
            {
                return new HasInstrumentAttachmentsResponse
                {
                    Success = false,
                    Message = result.Message
                };
            }

            // HasAttachments holds the helper's boolean value, and it is returned only when the
            // helper succeeded.
            return new HasInstrumentAttachmentsResponse()
            {
                Success = true,
                HasAttachments = result.ReturnValue
            };
        }

        #region Helpers

        /// <summary>
        /// This value overrides the base member for every inherited helper that reads
        /// AttachmentStorageCategory, so all instrument operations use this one category name.
        /// </summary>
        protected override string AttachmentStorageCategory => "InstrumentAttachments";

        /// <summary>
        /// This adapter lets the pair returned by the base helpers go straight into Select and into
        /// a single-argument call, by unpacking the pair into the two-argument overload.
        /// </summary>
        private static InstrumentAttachment GetInstrumentAttachment((ts_DataResourceObjectAttachment resourceObjectAttachment, ts_DataAttachment attachment) tuple)
        {
            return GetInstrumentAttachment(tuple.resourceObjectAttachment, tuple.attachment);
        }

        /// <summary>
        /// The link record supplies the instrument id, the attachment id and the note. The
        /// attachment record supplies the name, length, type and original file name. Each date is
        /// produced from both records through ts_DateTime.Min and ts_DateTime.Max.
        /// </summary>
        private static InstrumentAttachment GetInstrumentAttachment(ts_DataResourceObjectAttachment resourceObjectAttachment, ts_DataAttachment attachment)
        {
            return new InstrumentAttachment()
            {
                InstrumentId = resourceObjectAttachment.ResourceObjectId,
                Name = attachment.AttachmentName,
                InstrumentAttachmentId = resourceObjectAttachment.ResourceObjectAttachmentId,
                CreatedOn = ts_DateTime.Min(attachment.CreateAt, resourceObjectAttachment.CreateAt),
                LastModifiedOn = ts_DateTime.Max(attachment.LastModified, resourceObjectAttachment.LastModified),
                FileLength = attachment.FileLength,
                FileType = (AttachmentFileType) attachment.AttachmentType,
                Note = resourceObjectAttachment.Note,
                OriginalFileName = attachment.OriginalFileName
            };
        }

        /// <summary>
        /// WCF looks for a public static Configure method that takes a ServiceConfiguration and
        /// calls it when it builds the host; this one applies the shared HTTP setup for
        /// IInstrumentAttachmentService from the common default settings.
        /// </summary>
        public static void Configure(ServiceConfiguration config)
        {
            Configuration.ConfigureServiceForHttp<IInstrumentAttachmentService>(config, Common.Properties.Settings.Default);
        }
        #endregion Helpers
    }
}
