/*
 * Runs a per-call WCF service that lists, reads, streams, adds, updates, deletes and checks for
 * attachments of contract confirmations, which the contracts call contract documents. Each public
 * operation does the same steps in order. It initializes the shared utilities and authenticates
 * the caller. It then passes the ids and the user to generic attachment helpers inherited from the
 * base class. Finally it turns their OperationResult into a response carrying Success and Message.
 * The overrides supply the confirmation-specific parts: loading parents and link rows, creating a
 * link, the permission checks and the storage category. The factory registers the service in a
 * Unity container for hosting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using Common.Logging;
using Jalbeno.Core.DataClassHelpers;
using Jalbeno.Core.Settings;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Personal;
using Jalbeno.DataClasses.Security;
using Jalbeno.Framework;
using Jalbeno.Framework.Annotations;
using Jalbeno.Framework.Tools;
using Jalbeno.WCF.AttachmentService.Contracts.DataContracts;
using Jalbeno.WCF.AttachmentService.Contracts.MessageContracts;
using Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts;
using Jalbeno.WCF.Common;
using Unity;
using Unity.Lifetime;
using ContractDocumentAttachment = Jalbeno.WCF.AttachmentService.Contracts.DataContracts.ContractDocumentAttachment;
using ts_DataContractDocumentAttachment = Jalbeno.DataClasses.ts_DataContractDocumentAttachment;
using ts_DataContractDocumentAttachment_C = Jalbeno.DataClasses.ts_DataContractDocumentAttachment_C;
using ts_DataContractConfirmation = Jalbeno.DataClasses.Personal.ts_DataContractConfirmation;

namespace Jalbeno.WCF.AttachmentService.Implementations
{
    /// <summary>
    /// PerCall gives each request a fresh instance, so nothing carries over between calls.
    /// AspNetCompatibility Required means the host must run with ASP.NET compatibility enabled, or
    /// the service will not open.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
    [VerifyDatabaseIdentifier]
    public class ContractDocumentAttachmentService : AttachmentService<ts_DataContractConfirmation, ts_DataContractDocumentAttachment, ts_DataContractDocumentAttachment_C>, IContractDocumentAttachmentService
    {
        private readonly ILog m_log;

        public ContractDocumentAttachmentService(ISettingsService settingsService, ILog log): base(settingsService, log)
        {
            m_log = log;
        }

        #region Service Implementation
        
        /// <summary>
        /// Loads one link row and its file record by link id for the authenticated user and maps
        /// the pair to the data contract. A failed lookup passes the helper's message through
        /// unchanged.
        /// </summary>
        public GetContractDocumentAttachmentResponse GetContractDocumentAttachment(GetContractDocumentAttachmentRequest request)
        {
            // Every operation here makes this call first, before authenticating. The factory makes
            // the same call when it sets up the container.
            Jalbenov4Utilities.Initialize();

            //authenticate user
            var authenticateResult = GetAuthenticatedUser();

            // An unauthenticated caller gets Success false with the fixed text "Unknown User." and
            // no attachment, rather than an exception.
            if (!authenticateResult.Success)
            {
                return new GetContractDocumentAttachmentResponse { Success = false, Message = "Unknown User."};
            }

            var result = GetAttachmentAndAttachmentLink(request.ContractDocumentAttachmentId, authenticateResult.ReturnValue, false, null);

            if(!result.Success) return new GetContractDocumentAttachmentResponse {Success = false, Message = result.Message};

            return new GetContractDocumentAttachmentResponse
            {
                ContractDocumentAttachment = GetContractDocumentAttachment(result.ReturnValue),
                Success = true
            };

        }


        /// <summary>
        /// ContractDocumentId is the contract confirmation id. All link rows under that parent come
        /// back, each paired with its file record.
        /// </summary>
        public GetContractDocumentAttachmentsResponse GetContractDocumentAttachments(GetContractDocumentAttachmentsRequest request)
        {
            Jalbenov4Utilities.Initialize();

            //authenticate user
            var authenticateResult = GetAuthenticatedUser();
            if (!authenticateResult.Success)
            {
                return new GetContractDocumentAttachmentsResponse { Success = false, Message = "Unknown User."};
            }

            var result = GetParentsAttachmentsAndAttachmentLinks(request.ContractDocumentId, authenticateResult.ReturnValue);

            if (!result.Success) return new GetContractDocumentAttachmentsResponse {Success = false, Message = result.Message};

            return new GetContractDocumentAttachmentsResponse
            {
                ContractDocumentAttachments = result.ReturnValue.Select(GetContractDocumentAttachment).ToArray(),
                Success = true
            };

        }

       

        /// <summary>
        /// Streams the stored file content. RangeFrom and RangeTo pass to the helper unchanged, so
        /// partial reads are resolved there.
        /// </summary>
        public GetContractDocumentAttachmentDataResponse GetContractDocumentAttachmentData(GetContractDocumentAttachmentDataRequest request)
        {
            Jalbenov4Utilities.Initialize();

            //authenticate user
            var authenticateResult = GetAuthenticatedUser();

            if (!authenticateResult.Success)
            {
                // Even on failure the response gets an empty MemoryStream, so the stream body is
                // never null.
                return new GetContractDocumentAttachmentDataResponse {Success = false, Message = "Unknown User.", Stream = new System.IO.MemoryStream()};
            }

            var result = GetAttachmentData(request.ContractDocumentAttachmentId, authenticateResult.ReturnValue, request.RangeFrom, request.RangeTo);

            // Same rule as the authentication branch: a failed read still returns an empty stream
            // alongside the helper's message.
            if(!result.Success) {return new GetContractDocumentAttachmentDataResponse{Success = false, Message = result.Message, Stream = new System.IO.MemoryStream()};}

            return new GetContractDocumentAttachmentDataResponse
            {
                Success = true,
                Stream = result.ReturnValue
            };
        }

      

        /// <summary>
        /// Creates a new attachment from FileName and Stream under the confirmation given by
        /// ContractDocumentId. It then returns the new link and file record in mapped form.
        /// </summary>
        public AddContractDocumentAttachmentResponse AddContractDocumentAttachment(AddContractDocumentAttachmentRequest request)
        {
            Jalbenov4Utilities.Initialize();

            //authenticate user
            var authenticateResult = GetAuthenticatedUser();
            if (!authenticateResult.Success)
            {
                return new AddContractDocumentAttachmentResponse{Success = false, Message = "Unknown User."};
            }

            var result = AddAttachmentAndAttachmentLink(request.ContractDocumentId, authenticateResult.ReturnValue, request.FileName, request.Stream, null);

            if(!result.Success)
            {
                // Unlike the other operations, a failed add reports the fixed text "AddAttachment
                // Failed" instead of the helper's message.
                return new AddContractDocumentAttachmentResponse {Success = false, Message = "AddAttachment Failed"};
            }

            return new AddContractDocumentAttachmentResponse
            {
                Success = true,
                ContractDocumentAttachment = GetContractDocumentAttachment(result.ReturnValue)
            };
        }
  

       
        /// <summary>
        /// Removes the link row found by ContractDocumentAttachmentId, working through the base
        /// helper with the caller's identity. Only Success and Message come back.
        /// </summary>
        public DeleteContractDocumentAttachmentResponse DeleteContractDocumentAttachment(DeleteContractDocumentAttachmentRequest request)
        {
            Jalbenov4Utilities.Initialize();

            //authenticate user
            var authenticateResult = GetAuthenticatedUser();
            if (!authenticateResult.Success)
            {
                return new DeleteContractDocumentAttachmentResponse { Success = false, Message = "Unknown User."};
            }

            var result = DeleteAttachmentAndAttachmentLink(request.ContractDocumentAttachmentId, authenticateResult.ReturnValue);

            if (!result.Success) return new DeleteContractDocumentAttachmentResponse {Success = false, Message = result.Message};

            return new DeleteContractDocumentAttachmentResponse
            {
                Success = true
            };
        }

        /// <summary>
        /// Changes metadata only, the display name and the note. File content is changed through
        /// UpdateContractDocumentAttachmentData.
        /// </summary>
        public UpdateContractDocumentAttachmentResponse UpdateContractDocumentAttachment(UpdateContractDocumentAttachmentRequest request)
        {
            Jalbenov4Utilities.Initialize();

            //authenticate user
            var authenticateResult = GetAuthenticatedUser();
            if (!authenticateResult.Success)
            {
                return new UpdateContractDocumentAttachmentResponse { Success = false, Message = "Unknown User."};
            }

            // The request must carry ContractDocumentAttachment. If it is null, reading its id
            // throws before the helper is reached.
            var result = UpdateAttachmentAndAttachmentLink(
                            request.ContractDocumentAttachment.ContractDocumentAttachmentId, 
                            authenticateResult.ReturnValue, 
                            (attachment, attachmentLink) =>
                            {
                                attachment.AttachmentName = request.ContractDocumentAttachment.Name;
                                attachmentLink.Note = request.ContractDocumentAttachment.Note;
                            }, 
                            null);

            if(!result.Success) return new UpdateContractDocumentAttachmentResponse {Success = false, Message = result.Message};

            return new UpdateContractDocumentAttachmentResponse
            {
                Success = true,
                ContractDocumentAttachment = GetContractDocumentAttachment(result.ReturnValue)
            };

        }

       
        /// <summary>
        /// Replaces the stored content of an existing attachment with the new FileName and Stream.
        /// The response holds the record as it stands afterward.
        /// </summary>
        public UpdateContractDocumentAttachmentDataResponse UpdateContractDocumentAttachmentData(UpdateContractDocumentAttachmentDataRequest request)
        {
            Jalbenov4Utilities.Initialize();

            //authenticate user
            var authenticateResult = GetAuthenticatedUser();
            if (!authenticateResult.Success)
            {
                return new UpdateContractDocumentAttachmentDataResponse { Success = false, Message = "Unknown User."};
            }

            var result = UpdateAttachmentData(request.ContractDocumentAttachmentId, authenticateResult.ReturnValue, request.FileName, request.Stream);

            if(!result.Success) return new UpdateContractDocumentAttachmentDataResponse {Success = false, Message = result.Message};

            return new UpdateContractDocumentAttachmentDataResponse
            {
                Success = true, 
                ContractDocumentAttachment = GetContractDocumentAttachment(result.ReturnValue)
            };
        }

        /// <summary>
        /// Answers whether a confirmation has any attachments. Only the parent id is passed to the
        /// helper, not the authenticated user.
        /// </summary>
        public HasContractDocumentAttachmentsResponse HasContractDocumentAttachments(HasContractDocumentAttachmentsRequest request)
        {
            Jalbenov4Utilities.Initialize();

            //authenticate user
            var authenticateResult = GetAuthenticatedUser();
            if (!authenticateResult.Success)
            {
                return new HasContractDocumentAttachmentsResponse { Success = false, Message = "Unknown User."};
            }

            var hasAttachmentResult = AttachmentParentHasAttachments(request.ContractDocumentId);

            if (!hasAttachmentResult.Success)
            {
                return new HasContractDocumentAttachmentsResponse { Success = false, Message = hasAttachmentResult.Message};
            }

            return new HasContractDocumentAttachmentsResponse
            {
                Success = true,
                HasAttachments = hasAttachmentResult.ReturnValue
            };
        }

       #endregion Service Implementation


        /// <summary>
        /// The base class reads this value as the storage category for this service's files. It
        /// names the contract confirmation parent type.
        /// </summary>
        protected override string AttachmentStorageCategory => "ContractConfirmation";

        /// <summary>
        /// Takes a new link row from the data cache and points it at the stored attachment and at
        /// the parent's ContractConfirmationId. The note starts out null.
        /// </summary>
        protected override ts_DataContractDocumentAttachment CreateNewAttachmentLink(ts_DataContractConfirmation attachmentParent, int attachmentId, int? attachmentOwnerId)
        {
            var result = ts_evt.DataCache.GetDataNew<ts_DataContractDocumentAttachment_C,ts_DataContractDocumentAttachment>();
            result.AttachmentId = attachmentId;
            result.Note = null;
            result.ContractConfirmationId = attachmentParent.ContractConfirmationId;
            return result;
        }

        /// <summary>
        /// Finds the confirmation that owns a link through its ContractConfirmationId.
        /// FirstOrDefault yields null when no row matches, hence CanBeNull.
        /// </summary>
        [CanBeNull]
        protected override ts_DataContractConfirmation GetAttachmentParent(ts_DataContractDocumentAttachment attachmentLink)
        {
            //get row from source table for given source id
            return new ts_DataContractConfirmation_C(ts_evt.aktConnection, attachmentLink.ContractConfirmationId).FirstOrDefault();
        }

        protected override IEnumerable<ts_DataContractConfirmation> GetAttachmentParents(int[] attachmentParentIds)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Writing needs a user group for the contract's owner group in the Invoice permission
        /// area, and that group must also have HasWriteRight. For example, a user in that group
        /// without the write flag gets "Permission denied" here.
        /// </summary>
        protected override OperationResult CanWriteAttachmentLinks(ts_DataContractConfirmation attachmentParent, ts_DataUser user, int? newAttachmentLinkOwnerId)
        {
            //check user permission to write here.
            var group = user.GetUserGroup(attachmentParent.Contract.OwnerGroup, ts_DataPermission.ts_PermissionArea.Invoice);
            if (group != null && group.HasWriteRight) return OperationResult.Succeeded();
            return OperationResult.Failed("Permission denied");

        }

        /// <summary>
        /// Reading needs only a group for the owner group in the same area; write rights are not
        /// checked. So a read-only member can list and download but not change anything.
        /// </summary>
        protected override OperationResult CanReadAttachmentLinks(ts_DataContractConfirmation attachmentParent, ts_DataUser user)
        {
            //check user permission to read here.
            if (user.GetUserGroup(attachmentParent.Contract.OwnerGroup, ts_DataPermission.ts_PermissionArea.Invoice) != null)
                return OperationResult.Succeeded();
            return OperationResult.Failed("Permission denied");
        }

        /// <summary>
        /// Tells the base class which file record a link row points to, so the two can be loaded
        /// and returned as a pair.
        /// </summary>
        protected override int GetAttachmentId(ts_DataContractDocumentAttachment attachmentLink)
        {
            return attachmentLink.AttachmentId;
        }

        /// <summary>
        /// Loads a parent by its id, as when a request names a ContractDocumentId. It returns null
        /// when no confirmation has that id.
        /// </summary>
        [CanBeNull]
        protected override ts_DataContractConfirmation GetAttachmentParent(int attachmentParentId)
        {
            return new ts_DataContractConfirmation_C(ts_evt.aktConnection, attachmentParentId).FirstOrDefault();
        }

        /// <summary>
        /// The link collection is built from the parent alone. The user argument does not narrow it
        /// here; access is decided by CanReadAttachmentLinks.
        /// </summary>
        protected override IEnumerable<ts_DataContractDocumentAttachment> GetAttachmentLinks(ts_DataContractConfirmation attachmentParent, ts_DataUser user)
        {
            return new ts_DataContractDocumentAttachment_C(ts_evt.aktConnection, attachmentParent);
        }

        /// <summary>
        /// Same as the single-parent overload, but collects the link rows of several parents in one
        /// collection.
        /// </summary>
        protected override IEnumerable<ts_DataContractDocumentAttachment> GetAttachmentLinks(IEnumerable<ts_DataContractConfirmation> attachmentParents, ts_DataUser user)
        {
            return new ts_DataContractDocumentAttachment_C(ts_evt.aktConnection, attachmentParents);
        }

        
        /// <summary>
        /// This tuple overload lets the mapper be passed straight to Select over the helper's
        /// pairs.
        /// </summary>
        private static ContractDocumentAttachment GetContractDocumentAttachment((ts_DataContractDocumentAttachment contractDocumentAttachment, ts_DataAttachment attachment) tuple)
        {
            return GetContractDocumentAttachment(tuple.contractDocumentAttachment, tuple.attachment);
        }

        /// <summary>
        /// ContractDocumentAttachmentId is the link row's primary key, not the file record's.
        /// ContractDocumentId is the confirmation id.
        /// </summary>
        private static ContractDocumentAttachment GetContractDocumentAttachment(ts_DataContractDocumentAttachment contractDocumentAttachment, ts_DataAttachment attachment)
        {
            return new ContractDocumentAttachment
            {
                ContractDocumentId = contractDocumentAttachment.ContractConfirmationId,
                Name = attachment.AttachmentName,
                ContractDocumentAttachmentId = contractDocumentAttachment.PrimaryKeyValue,
                CreatedOn = attachment.CreateAt.Min(contractDocumentAttachment.CreateAt),
                LastModifiedOn = attachment.LastModified.Max(contractDocumentAttachment.LastModified),
                FileLength = attachment.FileLength,
                Note = contractDocumentAttachment.Note,
                OriginalFileName = attachment.OriginalFileName
            };
        }

        /// <summary>
        /// WCF calls a public static Configure(ServiceConfiguration) on the service class to set up
        /// its endpoints in code. Here that setup is given to the shared HTTP configuration and the
        /// common settings.
        /// </summary>
        public static void Configure(ServiceConfiguration config)
        {
            Configuration.ConfigureServiceForHttp<IContractDocumentAttachmentService>(config, Common.Properties.Settings.Default);
        }
    }
    

    /// <summary>
    /// Host factory that builds the service through Unity. The JWT authorization manager comes from
    /// the base factory.
    /// </summary>
    public class ContractDocumentAttachmentServiceFactory : JwtAuthorizationManagerUnityServiceHostFactory
    {
        protected override void ConfigureContainer(IUnityContainer container)
        {
            Jalbenov4Utilities.Initialize();
            // The service constructor needs ISettingsService and ILog. ISettingsService is mapped
            // below; apart from the log extension added here, no ILog mapping appears.
            container.AddNewExtension<Jalbeno.Framework.Logging.Unity.LogExtension>();
            container.RegisterType<ISettingsService, Jalbeno.Core.Settings.SettingsService>();
            container.RegisterType<IContractDocumentAttachmentService, ContractDocumentAttachmentService>();
        }
    }
}
