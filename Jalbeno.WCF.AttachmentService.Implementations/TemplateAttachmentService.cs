/*
 * Exposes template attachment operations as a per-call WCF service, so every request gets a fresh
 * instance built by the Unity container that TemplateAttachmentServiceFactory configures. Each
 * public operation runs the same sequence: it calls Jalbenov4Utilities.Initialize, resolves the
 * authenticated user, delegates to a generic AttachmentService base method, and maps the result
 * into a response. A template is both the attachment parent and the attachment link: it holds one
 * nullable AttachmentId, so the link-related overrides hand back the template itself. Stored
 * attachment data is filed under the "Template" storage category, and the static Configure method
 * sets up the HTTP endpoint.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Activation;
using Jalbeno.Core.Settings;
using Jalbeno.DataClasses.Plan;
using Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts;
using Jalbeno.Framework.Annotations;
using Jalbeno.Framework.Logging.Unity;
using Jalbeno.WCF.Common;
using Unity;
using Unity.Lifetime;
using Common.Logging;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Security;
using Jalbeno.Framework;
using Jalbeno.Framework.Guard;
using Jalbeno.Framework.Tools;

namespace Jalbeno.WCF.AttachmentService.Implementations
{
    /// <summary>
    /// This class implements service methods to work with Template Attachments. 
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
    [VerifyDatabaseIdentifierAttribute()]
    public class TemplateAttachmentService : AttachmentService<ts_DataTemplate, ts_DataTemplate, ts_DataTemplate_C>,
        ITemplateAttachmentService
  
    {
        /// <summary>
        /// The Logging interface.
        /// </summary>
        private readonly ILog m_log;

        /// <summary>
        /// Initializes a new instance of the <see cref="TemplateAttachmentService"/> class.
        /// </summary>
        /// <param name="settingsService">Service to retrieve application configuration settings.</param>
        /// <param name="log">The Logging interface.</param>
        public TemplateAttachmentService(
            ISettingsService settingsService, 
            ILog log)
            : base(settingsService, log)
        {
            // The same logger instance is also passed to the base constructor, so both levels log
            // through one ILog.
            m_log = log;
        }
  
        /// <summary>
        /// Gets a value indicating whether the Attachment link is also the Attachment parent.
        /// </summary>
        protected override bool AttachmentLinkIsAttachmentParent => true;

        /// <summary>
        /// Removes the Attachment from the template.
        /// </summary>
        /// <param name="attachmentParent">THe attachment parent.</param>
        /// <param name="attachment">The attachment to remove.</param>
        protected override void RemoveAttachmentFromParent(
            ts_DataTemplate attachmentParent, 
            ts_DataAttachment attachment)
        {          
            // A template references at most one attachment through its nullable AttachmentId, so
            // detaching means clearing that field. Afterwards GetAttachmentId reports -1 for this
            // template.
            attachmentParent.AttachmentId = null;          
        }

        /// <summary>
        /// Gets a Template Attachment from the template Attachment identifier.
        /// </summary>
        /// <param name="request">The template Attachment identifier.</param>
        /// <returns>The Service response.</returns>

        public GetTemplateAttachmentResponse GetTemplateAttachment(GetTemplateAttachmentRequest request)
        {
            // Every operation calls this before doing anything else, including authentication. The
            // factory also calls it when it configures the container.
            Jalbenov4Utilities.Initialize();

            // A failed lookup is reported with the fixed text "Unknown User." rather than any
            // message from the lookup result.
            var userResult = GetAuthenticatedUser();

            if (!userResult.Success)
            {
                return new GetTemplateAttachmentResponse
                {
                    Success = false,
                    Message = "Unknown User."
                };
            }

            // Because the link is the template itself, a TemplateAttachmentId is a template
            // identifier. GetTemplateAttachment below fills TemplateAttachmentId from TemplateId.
            var dataResult = GetAttachmentAndAttachmentLink(
                request.TemplateAttachmentId, 
                userResult.ReturnValue);

            if (!dataResult.Success)
            {
                return new GetTemplateAttachmentResponse
                {
                    Success = false,
                    Message = dataResult.Message
                };
            }

            // ReturnValue is a (link, attachment) tuple. The private overload unpacks it and
            // builds the data transfer object.
            return new GetTemplateAttachmentResponse
            {
                TemplateAttachment = GetTemplateAttachment(dataResult.ReturnValue),
                Success = true
            };    

        }

        /// <summary>
        /// Gets the Attachment data from an Attachment identifier.
        /// </summary>
        /// <param name="request">The Attachment identifier.</param>
        /// <returns>The Service response.</returns>
        public GetTemplateAttachmentDataResponse GetTemplateAttachmentData(GetTemplateAttachmentDataRequest request)
        {
            Jalbenov4Utilities.Initialize();

            var userResult = GetAuthenticatedUser();

            if (!userResult.Success)
            {
                // Failure responses still carry an empty MemoryStream rather than no stream, so
                // the Stream property is never null in any response from this method.
                return new GetTemplateAttachmentDataResponse
                {
                    Success = false,
                    Message = "Unknown User.",
                    Stream = new System.IO.MemoryStream()
                };
            }

            // RangeFrom and RangeTo are passed through unchanged, together with the template
            // identifier and the user. Reading the bytes is left entirely to the base class.
            var dataResult = GetAttachmentData(
                request.TemplateAttachmentId, 
                userResult.ReturnValue,
                request.RangeFrom, 
                request.RangeTo);

            if (!dataResult.Success)
            {
                // Same empty-stream rule as the authentication failure, but the base result's
                // message is passed on.
                return new GetTemplateAttachmentDataResponse
                {
                    Success = false,
                    Message = dataResult.Message,
                    Stream = new System.IO.MemoryStream()
                };
            }

            // The stream from the base result goes to the caller as is. No copy or wrap is made
            // here.
            return new GetTemplateAttachmentDataResponse
            {
                Success = true,
                Stream = dataResult.ReturnValue
            };
        }

        /// <summary>
        /// Adds a Template Attachment.
        /// </summary>
        /// <param name="request">The request containing the Template Attachment information to add.</param>
        /// <returns>The Service response.</returns>

        public AddTemplateAttachmentResponse AddTemplateAttachment(AddTemplateAttachmentRequest request)
        {
            Jalbenov4Utilities.Initialize();

            var userResult = GetAuthenticatedUser();

            if (!userResult.Success)
            {
                return new AddTemplateAttachmentResponse
                {
                    Success = false,
                    Message = "Unknown User."
                };
            }

            // Unlike the other operations, this one is keyed by TemplateId, the parent, because
            // the attachment does not exist yet. The base class creates the link through
            // CreateNewAttachmentLink, which stores the new attachment's id on the template.
            var dataResult = AddAttachmentAndAttachmentLink(
                request.TemplateId, 
                userResult.ReturnValue,
                request.FileName, 
                request.Stream);

            if (!dataResult.Success)
            {
                // The caller gets the fixed text "AddAttachment Failed" here, not
                // dataResult.Message, so the base failure reason is not passed on.
                return new AddTemplateAttachmentResponse
                {
                    Success = false,
                    Message = "AddAttachment Failed"
                };
            }

            // The success response maps the newly created (template, attachment) pair, so the
            // caller receives the identifiers and metadata of what was stored.
            return new AddTemplateAttachmentResponse
            {
                Success = true,
                TemplateAttachment = GetTemplateAttachment(dataResult.ReturnValue)
            };
        }
        
        /// <summary>
        /// Deletes a Template Attachment.
        /// </summary>
        /// <param name="request">The request containing the Attachment identifier to delete.</param>
        /// <returns>The Service response.</returns>
        public DeleteTemplateAttachmentResponse DeleteTemplateAttachment(DeleteTemplateAttachmentRequest request)
        {
            Jalbenov4Utilities.Initialize();

            var userResult = GetAuthenticatedUser();

            if (!userResult.Success)
            {
                return new DeleteTemplateAttachmentResponse
                {
                    Success = false,
                    Message = "Unknown User."
                };
            }

            // The identifier names the template whose attachment should go. Clearing the
            // template's reference is the job of the RemoveAttachmentFromParent override.
            var dataResult = DeleteAttachmentAndAttachmentLink(
                request.TemplateAttachmentId,
                userResult.ReturnValue);

            if (!dataResult.Success)
            {
                return new DeleteTemplateAttachmentResponse
                {
                    Success = false,
                    Message = dataResult.Message
                };
            }

            // The delete response carries no data beyond the success flag.
            return new DeleteTemplateAttachmentResponse
            {
                Success = true
            }; ;
        }

        /// <summary>
        /// Updates a Template Attachment.
        /// </summary>
        /// <param name="request">The request containing the updated Template Attachment  information.</param>
        /// <returns>The Service response.</returns>
        public UpdateTemplateAttachmentResponse UpdateTemplateAttachment(UpdateTemplateAttachmentRequest request)
        {
            Jalbenov4Utilities.Initialize();

            var userResult = GetAuthenticatedUser();

            if (!userResult.Success)
            {
                // Same authentication guard as the other operations, written on one line.
                return new UpdateTemplateAttachmentResponse{Success = false, Message = "Unknown User."};
            }

            // request.TemplateAttachment is dereferenced before the call, so a request without it
            // throws NullReferenceException instead of returning a failure response. The update
            // delegate only renames the attachment and never touches the attachmentLink argument,
            // so the template record itself is not changed by this callback.
            var dataResult = UpdateAttachmentAndAttachmentLink(
                request.TemplateAttachment.TemplateAttachmentId,
                 userResult.ReturnValue,
               (attachment, attachmentLink) => attachment.AttachmentName = request.TemplateAttachment.Name);

            if (!dataResult.Success)
            {
                return new UpdateTemplateAttachmentResponse
                {
                    Success = false,
                    Message = dataResult.Message
                };
            }

            return new UpdateTemplateAttachmentResponse
            {
                Success = true,
                TemplateAttachment = GetTemplateAttachment(dataResult.ReturnValue)
            }; ;
        }

        /// <summary>
        /// Updates the template Attachment data.
        /// </summary>
        /// <param name="request">The request containing the updated template Attachment data information.</param>
        /// <returns>The Service response.</returns>
        public UpdateTemplateAttachmentDataResponse UpdateTemplateAttachmentData(UpdateTemplateAttachmentDataRequest request)
        {
            Jalbenov4Utilities.Initialize();

            var userResult = GetAuthenticatedUser();

            if (!userResult.Success)
            {
                return new UpdateTemplateAttachmentDataResponse{Success = false, Message = "Unknown User."};
            }

            // The file name and stream replace the stored content of the attachment the template
            // points to. The updated pair is then mapped like in the other operations.
            var dataResult = UpdateAttachmentData(
                request.TemplateAttachmentId,
                 userResult.ReturnValue,
                request.FileName,
                request.Stream);

            if (!dataResult.Success)
            {
                return new UpdateTemplateAttachmentDataResponse
                {
                    Success = false,
                    Message = dataResult.Message
                };
            }

            return new UpdateTemplateAttachmentDataResponse
            {
                Success = true,
                TemplateAttachment = GetTemplateAttachment(dataResult.ReturnValue)
            }; ;
        }

        /// <summary>
        /// Determines if a Template has template Attachments.
        /// </summary>
        /// <param name="request">The request containing the template Id.</param>
        /// <returns>The Service response.</returns>
        public HasTemplateAttachmentsResponse HasTemplateAttachments(HasTemplateAttachmentsRequest request)
        {
            Jalbenov4Utilities.Initialize();

            var userResult = GetAuthenticatedUser();

            if (!userResult.Success)
            {
                return new HasTemplateAttachmentsResponse { Success = false, Message = "Unknown User."};
            }

            // Only the template identifier is passed. The authenticated user is checked above but
            // is not handed to this query.
            var result = AttachmentParentHasAttachments(
                request.TemplateId);

            if (!result.Success)
            {
                return new HasTemplateAttachmentsResponse
                {
                    Success = false,
                    Message = result.Message
                };
            }

            // HasAttachments is set only on success. Failure responses leave it at its default.
            return new HasTemplateAttachmentsResponse
            {
                Success = true,
                HasAttachments = result.ReturnValue
            };
        }

        #region Attachment protected methods overrides
      
        /// <summary>Gets the Attachment storage category for the storage of the Attachment data in the filesystem.</summary>
        protected override string AttachmentStorageCategory => "Template";


        /// <summary>
        /// Creates a new Attachment link, without saving it, with the specified parent
        /// <see cref="Jalbeno.DataClasses.Plan.ts_DataTemplate" /> and <see cref="Jalbeno.DataClasses.Global.ts_DataAttachment" />.
        /// </summary>
        /// <param name="attachmentParent">The Attachment parent.</param>
        /// <param name="attachmentId">The Attachment identifier.</param>
        /// <param name="attachmentOwnerId">The Attachment owner identifier.</param>
        /// <returns>A new (not saved) <see cref="Jalbeno.DataClasses.Plan.ts_DataTemplate" />.</returns>
        protected override ts_DataTemplate CreateNewAttachmentLink(ts_DataTemplate attachmentParent, int attachmentId, int? attachmentOwnerId)
        {
            // No separate link object is created: the parent template itself is updated and
            // returned as the link. Any AttachmentId already on the template is overwritten, and
            // attachmentOwnerId is not used.
            attachmentParent.AttachmentId = attachmentId;

            return attachmentParent;
        }

        
        /// <summary>
        /// Checks if the current user can read the attachment links of an attachment parent.
        /// </summary>
        /// <param name="attachmentParent">The Attachment parent.</param>
        /// <param name="user">The user to check.</param>
        /// <returns>The <see cref="OperationResult"/>.</returns>
        protected override OperationResult CanReadAttachmentLinks(
            ts_DataTemplate attachmentParent, 
            ts_DataUser user)
        {
            // Returns success for every template and user. These overrides add no
            // template-specific read restriction.
            return OperationResult.Succeeded();
        }

        /// <summary>
        /// Gets the <see cref="ts_DataTemplate"/> parent associated with the attachment link.
        /// </summary>
        /// <param name="attachmentLink">The Attachment link.</param>
        /// <returns>A <see cref="ts_DataTemplate"/>.</returns>
        [Jalbeno.Framework.Annotations.CanBeNullAttribute]
        protected override ts_DataTemplate GetAttachmentParent(
            ts_DataTemplate attachmentLink)
        {
            // Because AttachmentLinkIsAttachmentParent is true, the link and the parent are the
            // same object, so the link is returned unchanged.
            return attachmentLink;
        }

        /// <summary>
        /// Gets the Attachment identifier associated with the attachment link.
        /// </summary>
        /// <param name="attachmentLink">The Attachment link.</param>
        /// <returns>An <see cref="int"/>.</returns>
        protected override int GetAttachmentId(
            ts_DataTemplate attachmentLink)
        {
            // A template with no attachment has a null AttachmentId, which maps to -1. For
            // example, AttachmentId 42 gives 42, while a template whose attachment was removed
            // through RemoveAttachmentFromParent gives -1.
            return attachmentLink.AttachmentId.GetValueOrDefault(-1);
        }

        /// <summary>
        /// Checks if the current user can write or delete 
        /// attachment links to an attachment parent entity.
        /// </summary>
        /// <param name="attachmentParent">The Attachment parent.</param>
        /// <param name="user">The user to check.</param>
        /// <param name="newAttachmentLinkOwnerId">The new owner identifier.</param>
        /// <returns>The <see cref="OperationResult"/>.</returns>
        protected override OperationResult CanWriteAttachmentLinks(
            ts_DataTemplate attachmentParent,
            ts_DataUser user,
            int? newAttachmentLinkOwnerId)
        {
            // Like CanReadAttachmentLinks, this returns success regardless of the template, the
            // user or the proposed owner identifier.
            return OperationResult.Succeeded();
        }

        /// <summary>
        /// Gets the <see cref="ts_DataTemplate"/>
        /// </summary>
        /// <param name="attachmentParentId">The identifier of the template.</param>
        /// <returns>A template model.</returns>
        protected override ts_DataTemplate GetAttachmentParent(int attachmentParentId)
        {
            // Reads the template by primary key from ts_evt.DataCache, using the same
            // ts_DataTemplate_C type the base class is parameterised with.
            return ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataTemplate_C, ts_DataTemplate>(attachmentParentId);
        }

        /// <summary>
        /// Gets the templates associated with the parent ids.
        /// </summary>
        /// <param name="attachmentParentIds">The attachment parent identifiers.</param>
        /// <returns>A collection of templates.</returns>
        protected override IEnumerable<ts_DataTemplate> GetAttachmentParents(int[] attachmentParentIds)
        {
            // Batch form of the single-key lookup above, reading every requested template by
            // primary key from the same cache in one call.
            return ts_evt.DataCache.GetDataByPrimaryKeys<ts_DataTemplate_C, ts_DataTemplate>(attachmentParentIds);
        }

        /// <summary>
        /// Gets a collection of all <see cref="ts_DataTemplate"/> that reference the
        /// given <paramref name="attachmentParent"/> and are owned by the given <paramref name="user"/>.
        /// </summary>
        /// <param name="attachmentParent">The Attachment parent.</param>
        /// <param name="user">The user.</param>
        /// <returns>
        /// A collection of templates.
        /// </returns>
        protected override IEnumerable<ts_DataTemplate> GetAttachmentLinks(
            ts_DataTemplate attachmentParent, 
            ts_DataUser user)
        {
            // Since a template is its own link, the link set is a one-element array holding the
            // template. The user argument does not filter it.
            return new[] {attachmentParent};
        }

        /// <summary>
        /// Gets a collection of all <see cref="ts_DataTemplate"/> that reference the
        /// given <paramref name="attachmentParents"/> and are owned by the given <paramref name="user"/>.
        /// </summary>
        /// <param name="attachmentParents">The Attachment parents.</param>
        /// <param name="user">The user.</param>
        /// <returns>
        /// A collection of templates.
        /// </returns>
        protected override IEnumerable<ts_DataTemplate> GetAttachmentLinks(IEnumerable<ts_DataTemplate> attachmentParents, ts_DataUser user)
        {
            // For the same reason, the parents are returned unchanged as their own links, again
            // without filtering by user.
            return attachmentParents;
        }

        #endregion Attachment protected methods overrides

        #region Transformations: { attachment, template } <=> Data Transfer Object
       
        /// <summary>
        /// Maps a template Attachment connection from reading a <see cref="ts_DataTemplate" /> and a <see cref="ts_DataAttachment" /> objects
        ///  into a <see cref="TemplateAttachment" /> object.
        /// </summary>
        /// <param name="tuple">Contains an attachment link model partially populated and an attachment model.</param>
        /// <returns>
        /// A fully populated <see cref="TemplateAttachment" />.
        /// </returns>
        private static TemplateAttachment GetTemplateAttachment(
            (ts_DataTemplate AttachmentLink, ts_DataAttachment Attachment) tuple)
        {
            // Adapter used by the public operations, whose base results return the link and
            // attachment as a named tuple.
            return GetTemplateAttachment(tuple.AttachmentLink, tuple.Attachment);
        }

        /// <summary>
        /// Maps a template Attachment connection from reading a <see cref="ts_DataTemplate" />
        /// and <see cref="ts_DataAttachment" /> objects into a <see cref="TemplateAttachment" /> object.
        /// </summary>
        /// <param name="templateAttachment">The attachment link model.</param>
        /// <param name="attachment">The Attachment model.</param>
        /// <returns>A fully populated <see cref="TemplateAttachment"/>.</returns>
        private static TemplateAttachment GetTemplateAttachment(
            ts_DataTemplate templateAttachment, 
            ts_DataAttachment attachment)
        {
            // TemplateAttachmentId is filled from TemplateId, matching the identifiers the
            // operations accept. CreatedOn takes the earlier of the two creation times and
            // LastModifiedOn the later of the two modification times. For example, if the template
            // was created before the attachment but the attachment was edited last, CreatedOn is
            // the template's time and LastModifiedOn the attachment's. Name, FileLength and
            // OriginalFileName come from the attachment alone.
            return new TemplateAttachment
            {
                TemplateId =  templateAttachment.TemplateId,
                Name = attachment.AttachmentName,
                TemplateAttachmentId = templateAttachment.TemplateId,
                CreatedOn = ts_DateTime.Min(attachment.CreateAt, templateAttachment.CreateAt),
                LastModifiedOn = ts_DateTime.Max(attachment.LastModified, templateAttachment.LastModified),
                FileLength = attachment.FileLength,
                OriginalFileName = attachment.OriginalFileName
            };
        }
        #endregion Transformations: { attachment, template } <=> Data Transfer Object
        
#region Configuring Machinery

        /// <summary> Configures the Service to not use security credentials for transport, (required to get past a ServiceKnownType error) plus </summary>
        /// <remarks>setting up the bindingaddress through app.config or CustomBindings.</remarks>
        /// <param name="config">The configuration.</param>
        public static void Configure(ServiceConfiguration config)
        {
            // WCF calls a public static Configure(ServiceConfiguration) on the service class when
            // it builds the host. This one passes the work to the shared HTTP configuration
            // helper, using the common project's default settings.
            Configuration.ConfigureServiceForHttp<ITemplateAttachmentService>(config, Jalbeno.WCF.Common.Properties.Settings.Default);
        }

        #endregion  Configuring Machinery
    }

    /// <summary>
    /// Service host factory for the <see cref="TemplateAttachmentService"/>.
    /// </summary>
    public class TemplateAttachmentServiceFactory : JwtAuthorizationManagerUnityServiceHostFactory        
    {
        /// <summary>
        /// Populates the <see cref="IUnityContainer" /> with <see cref="Type" /> to <see cref="Type" /> mappings
        /// as well as <see cref="Type" /> to <see cref="object" /> mappings which it uses to
        /// construct instances of the types being resolved.
        /// </summary>
        /// <param name="container">An <see cref="IUnityContainer" />.</param>
        protected override void ConfigureContainer(IUnityContainer container)
        {
            // Runs the same initialisation the service operations perform, this time while the
            // container is configured.
            Jalbenov4Utilities.Initialize();

            // The logging extension is added before the type registrations that resolving the
            // service relies on.
            container.AddNewExtension<LogExtension>();

            // Maps the settings abstraction that the service constructor takes as its first
            // parameter.
            container.RegisterType<ISettingsService, SettingsService>();

            // Maps the contract to this implementation. With the per-call instance mode, a new
            // TemplateAttachmentService is resolved from this container for each request.
            container.RegisterType<ITemplateAttachmentService, TemplateAttachmentService>();
        }
    }
}
