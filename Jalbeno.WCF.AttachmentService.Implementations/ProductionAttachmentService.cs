/*
 * Serves per-call WCF operations that read, list, stream, add, update and delete file attachments
 * linked to productions. Each public operation calls Jalbenov4Utilities.Initialize and resolves
 * the authenticated user, then delegates to a generic helper of the AttachmentService base class.
 * Failures come back as responses with Success false and a message rather than as exceptions. The
 * overrides supply the production-specific parts the base class calls back into: loading
 * productions and their links, creating a link, and checking write permission against an owner
 * group. Results arrive as pairs of link and attachment and are flattened into a single
 * ProductionAttachment contract.
 */
using Common.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using Jalbeno.Core.Settings;
using Jalbeno.DataClasses.Dispo;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Security;
using Jalbeno.Framework;
using Jalbeno.Framework.Annotations;
using Jalbeno.Framework.Extensions;
using Jalbeno.Framework.Tools;
using Jalbeno.WCF.AttachmentService.Contracts.DataContracts;
using Jalbeno.WCF.AttachmentService.Contracts.MessageContracts;
using Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts;
using Jalbeno.WCF.Common;
using Jalbeno.WCF.Common.Properties;
using ProductionAttachment = Jalbeno.WCF.AttachmentService.Contracts.DataContracts.ProductionAttachment;

namespace Jalbeno.WCF.AttachmentService.Implementations
{
	/// <summary>
	/// PerCall gives every request a fresh instance, so nothing held in fields carries over between
	/// requests.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
	[AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
	[VerifyDatabaseIdentifier]
	public class ProductionAttachmentService : AttachmentService<ts_DataProduction, ts_DataProductionAttachment, ts_DataProductionAttachment_C>, IProductionAttachmentService
	{
		#region Fields

		/// <summary>
		/// The logger is the same instance handed to the base constructor; it is kept here for this
		/// class's own error and info messages.
		/// </summary>
		private readonly ILog m_log;

		#endregion Fields

		#region Constructors

		public ProductionAttachmentService(ISettingsService settingsService, ILog log) : base(settingsService, log)
		{
			m_log = log;
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Loads one link and its attachment by link id for the current user, passing readOnly
		/// false, and maps the pair on success.
		/// </summary>
		public GetProductionAttachmentResponse GetProductionAttachment(GetProductionAttachmentRequest request)
		{
			// Every public operation in this class calls this first, before the user is resolved
			// or any data is touched.
			Jalbenov4Utilities.Initialize();

			// The resolved user is passed to each base helper as the acting user; when it cannot
			// be resolved, the operation stops with "Unknown User."
			var user = GetAuthenticatedUser();
			if (!user.Success)
			{
				return new GetProductionAttachmentResponse
				{
					Success = false,
					Message = "Unknown User."
				};
			}

			var getAttachmentResult = GetAttachmentAndAttachmentLink(request.ProductionAttachmentId, user.ReturnValue, readOnly: false);
			if (!getAttachmentResult.Success)
			{
				return new GetProductionAttachmentResponse
				{
					Success = false,
					Message = getAttachmentResult.Message
				};
			}

			return new GetProductionAttachmentResponse
			{
				ProductionAttachment = GetProductionAttachment(getAttachmentResult.ReturnValue),
				Success = true
			};
		}

		/// <summary>
		/// Returns all attachments for the production <see cref="GetProductionAttachmentsRequest.ProductionId"/>
		/// </summary>
		/// <param name="request">the GetProductionAttachmentsRequest </param>
		/// <returns>the attachments for the Production</returns>
		public GetProductionAttachmentsResponse GetProductionAttachments(GetProductionAttachmentsRequest request)
		{
			Jalbenov4Utilities.Initialize();

			var user = GetAuthenticatedUser();
			if (!user.Success)
			{
				return new GetProductionAttachmentsResponse
				{
					Success = false,
					Message = "Unknown User."
				};
			}

			// The helper returns link and attachment pairs, which the Select below maps through
			// the tuple overload of GetProductionAttachment.
			var getParentsAttachmentsResult = GetParentsAttachmentsAndAttachmentLinks(request.ProductionId, user.ReturnValue);
			if (!getParentsAttachmentsResult.Success)
			{
				return new GetProductionAttachmentsResponse
				{
					Success = false,
					Message = getParentsAttachmentsResult.Message
				};
			}

			return new GetProductionAttachmentsResponse
			{
				ProductionAttachments = getParentsAttachmentsResult.ReturnValue
					.Select(GetProductionAttachment)
					.ToArray(),
				Success = true
			};
		}

		/// <summary>
		/// Same as GetProductionAttachments but for several productions at once; the id array goes
		/// to the base helper, which ends up in GetAttachmentParents.
		/// </summary>
		public GetProductionsAttachmentsResponse GetProductionsAttachments(GetProductionsAttachmentsRequest request)
		{
			Jalbenov4Utilities.Initialize();

			var user = GetAuthenticatedUser();
			if (!user.Success)
			{
				return new GetProductionsAttachmentsResponse
				{
					Success = false,
					Message = "Unknown User."
				};
			}

			var getParentsAttachmentsResult = GetParentsAttachmentsAndAttachmentLinks(request.ProductionIds, user.ReturnValue);
			if (!getParentsAttachmentsResult.Success)
			{
				return new GetProductionsAttachmentsResponse
				{
					Success = false,
					Message = getParentsAttachmentsResult.Message
				};
			}

			return new GetProductionsAttachmentsResponse
			{
				ProductionAttachments = getParentsAttachmentsResult.ReturnValue
					.Select(GetProductionAttachment)
					.ToArray(),
				Success = true
			};
		}

		/// <summary>
		/// Streams the attachment content, forwarding RangeFrom and RangeTo for partial reads.
		/// </summary>
		public GetProductionAttachmentDataResponse GetProductionAttachmentData(GetProductionAttachmentDataRequest request)
		{
			Jalbenov4Utilities.Initialize();

			var user = GetAuthenticatedUser();
			if (!user.Success)
			{
				// Failed responses still carry an empty MemoryStream, so Stream is set on every
				// response this method returns.
				return new GetProductionAttachmentDataResponse
				{
					Success = false,
					Message = "Unknown User.",
					Stream = new MemoryStream()
				};
			}

			var getAttachmentDataResult = GetAttachmentData(request.ProductionAttachmentId, user.ReturnValue, request.RangeFrom, request.RangeTo);
			if (!getAttachmentDataResult.Success)
			{
				return new GetProductionAttachmentDataResponse
				{
					Success = false,
					Message = getAttachmentDataResult.Message,
					Stream = new MemoryStream()
				};
			}

			return new GetProductionAttachmentDataResponse
			{
				Success = true,
				Stream = getAttachmentDataResult.ReturnValue
			};
		}

		/// <summary>
		/// Creates the attachment from the uploaded stream and links it to the production, with
		/// OwnerId as the owner group of the new link.
		/// </summary>
		public AddProductionAttachmentResponse AddProductionAttachment(AddProductionAttachmentRequest request)
		{
			Jalbenov4Utilities.Initialize();

			var user = GetAuthenticatedUser();
			if (!user.Success)
			{
				return new AddProductionAttachmentResponse
				{
					Success = false,
					Message = "Unknown User."
				};
			}

			var addAttachmentResult = AddAttachmentAndAttachmentLink(request.ProductionId, user.ReturnValue, request.FileName, request.Stream, request.OwnerId);
			if (!addAttachmentResult.Success)
			{
				// The lambda overload builds the message only when error logging is enabled; the
				// base result's Error is logged with it.
				m_log.Error(m => m("AddAttachmentAndAttachmentLink Failed.".AddWithSpace(addAttachmentResult.Message)), addAttachmentResult.Error);
				return new AddProductionAttachmentResponse
				{
					Success = false,
					Message = "AddAttachment Failed".AddWithSpace(addAttachmentResult.Message)
				};
			}

			return new AddProductionAttachmentResponse
			{
				Success = true,
				ProductionAttachment = GetProductionAttachment(addAttachmentResult.ReturnValue)
			};
		}

		public DeleteProductionAttachmentResponse DeleteProductionAttachment(DeleteProductionAttachmentRequest request)
		{
			Jalbenov4Utilities.Initialize();

			var user = GetAuthenticatedUser();
			if (!user.Success)
			{
				return new DeleteProductionAttachmentResponse
				{
					Success = false,
					Message = "Unknown User."
				};
			}

			var deleteAttachmentResult = DeleteAttachmentAndAttachmentLink(request.ProductionAttachmentId, user.ReturnValue);
			if (!deleteAttachmentResult.Success)
			{
				return new DeleteProductionAttachmentResponse
				{
					Success = false,
					Message = deleteAttachmentResult.Message
				};
			}

			return new DeleteProductionAttachmentResponse
			{
				Success = true
			};
		}

		/// <summary>
		/// Applies the contract's fields through a callback, so the base helper decides when to
		/// load, check and save the records.
		/// </summary>
		public UpdateProductionAttachmentResponse UpdateProductionAttachment(UpdateProductionAttachmentRequest request)
		{
			Jalbenov4Utilities.Initialize();

			var user = GetAuthenticatedUser();
			if (!user.Success)
			{
				return new UpdateProductionAttachmentResponse
				{
					Success = false,
					Message = "Unknown User."
				};
			}

			var updateAttachmentResult = UpdateAttachmentAndAttachmentLink(request.ProductionAttachment.ProductionAttachmentId, user.ReturnValue,
				updateMethod: (attachment, attachmentLink) =>
				{
					// The name is written to the attachment record, while owner, category, note
					// and sort belong to the production link.
					attachment.AttachmentName = request.ProductionAttachment.Name;
					attachmentLink.OwnerGroupId = request.ProductionAttachment.OwnerId;
					attachmentLink.ProductionAttachmentCategoryId = request.ProductionAttachment.CategoryId;
					attachmentLink.Note = request.ProductionAttachment.Note;
					attachmentLink.Sort = request.ProductionAttachment.Sort;
				},
				newAttachmentLinkOwnerId: request.ProductionAttachment.OwnerId
			);
			if (!updateAttachmentResult.Success)
			{
				return new UpdateProductionAttachmentResponse
				{
					Success = false,
					Message = updateAttachmentResult.Message
				};
			}

			return new UpdateProductionAttachmentResponse
			{
				Success = true,
				ProductionAttachment = GetProductionAttachment(updateAttachmentResult.ReturnValue)
			};
		}

		public UpdateProductionAttachmentDataResponse UpdateProductionAttachmentData(UpdateProductionAttachmentDataRequest request)
		{
			Jalbenov4Utilities.Initialize();

			var user = GetAuthenticatedUser();
			if (!user.Success)
			{
				return new UpdateProductionAttachmentDataResponse
				{
					Success = false,
					Message = "Unknown User."
				};
			}

			// Replaces the stored file content and file name of an existing attachment and returns
			// the updated pair.
			var updateAttachmentDataResult = UpdateAttachmentData(request.ProductionAttachmentId, user.ReturnValue, request.FileName, request.Stream);
			if (!updateAttachmentDataResult.Success)
			{
				return new UpdateProductionAttachmentDataResponse
				{
					Success = false,
					Message = updateAttachmentDataResult.Message
				};
			}


			return new UpdateProductionAttachmentDataResponse
			{
				Success = true,
				ProductionAttachment = GetProductionAttachment(updateAttachmentDataResult.ReturnValue)
			};
		}

		/// <summary>
		/// Returns whether the particular production has any attachments.
		/// </summary>
		/// <param name="request">the request holding the <see cref="HasProductionAttachmentsRequest.ProductionId"/></param>
		/// <returns>whether the request has attachments</returns>
		public HasProductionAttachmentsResponse HasProductionAttachments(HasProductionAttachmentsRequest request)
		{
			Jalbenov4Utilities.Initialize();

			var user = GetAuthenticatedUser();
			if (!user.Success)
			{
				return new HasProductionAttachmentsResponse{
					Success = false,
					Message = "Unknown User."
				};
			}

			// Only ProductionId is passed here, not the user, so the answer does not depend on who
			// is asking.
			var hasAttachmentsResult = AttachmentParentHasAttachments(request.ProductionId);
			if (!hasAttachmentsResult.Success)
			{
				return new HasProductionAttachmentsResponse()
				{
					Success = false,
					Message = hasAttachmentsResult.Message
				};
			}

			return new HasProductionAttachmentsResponse
			{
				Success = true,
				HasAttachments = hasAttachmentsResult.ReturnValue
			};
		}
		#endregion Methods

		/// <summary>
		/// Category string this service hands to the base class for production attachments.
		/// </summary>
		protected override string AttachmentStorageCategory => "Production";

		#region AttachmentService Overrides

		/// <summary>
		/// Builds a new, unsaved link row from the data cache that ties the attachment id to the
		/// production and its owner group.
		/// </summary>
		protected override ts_DataProductionAttachment CreateNewAttachmentLink(
			ts_DataProduction attachmentParent,
			int attachmentId,
			[NotNull] int? attachmentOwnerId)
		{
			// The parameter is nullable to match the base signature, but a link cannot be created
			// without an owner group.
			if (!attachmentOwnerId.HasValue)
				throw new ArgumentNullException(nameof(attachmentOwnerId));

			var attachmentLink = ts_evt.DataCache.GetDataNew<ts_DataProductionAttachment_C, ts_DataProductionAttachment>();
			attachmentLink.AttachmentId = attachmentId;
			attachmentLink.Note = null;
			attachmentLink.ProductionId = attachmentParent.ProductionId;
			attachmentLink.OwnerGroupId = attachmentOwnerId.Value;
			return attachmentLink;
		}

		/// <summary>
		/// Succeeds for every production and user, so this service adds no read check at the
		/// production level.
		/// </summary>
		protected override OperationResult CanReadAttachmentLinks(ts_DataProduction attachmentParent, ts_DataUser user)
		{
			return OperationResult.Succeeded();
		}

		[CanBeNull]
		protected override ts_DataProduction GetAttachmentParent(ts_DataProductionAttachment attachmentLink)
		{
			// Returns null when no production has the link's ProductionId.
			return (new ts_DataProduction_C(ts_evt.aktConnection, attachmentLink.ProductionId)).FirstOrDefault();
		}

		/// <summary>
		/// Checks write permission on an existing link. When a new owner id is given, the right is
		/// checked on that group instead of the link's current one, so moving a link needs write
		/// access to the target owner.
		/// </summary>
		protected override OperationResult CanWriteAttachmentLink(
			ts_DataProductionAttachment attachmentLink,
			ts_DataUser user,
			int? newAttachmentLinkOwnerId)
		{
			ts_DataOwnerGroup ownerGroup;
			if (newAttachmentLinkOwnerId != null)
				ownerGroup = ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataOwnerGroup_C, ts_DataOwnerGroup>(newAttachmentLinkOwnerId.Value);
			else
				ownerGroup = attachmentLink.OwnerGroup;

			// The user needs a DocumentOwner permission with write right on the chosen group; no
			// permission at all counts as denied.
			var permission = user.GetUserGroup(ownerGroup, ts_DataPermission.ts_PermissionArea.DocumentOwner);
			if (permission == null
				|| !permission.HasWriteRight)
			{
				return OperationResult.Failed("Permission denied");
			}


			return OperationResult.Succeeded();
		}

		/// <summary>
		/// Checks whether the user may create links under a production. A given owner id that
		/// matches no group fails at once. Example: newAttachmentLinkOwnerId 5 with no group 5
		/// returns "Unknown owner group or permission denied. OwnerId = 5." With null, the
		/// production's own owner group is checked instead.
		/// </summary>
		protected override OperationResult CanWriteAttachmentLinks(
			ts_DataProduction attachmentParent,
			ts_DataUser user,
			int? newAttachmentLinkOwnerId)
		{
			ts_DataOwnerGroup ownerGroup = null;
			if (newAttachmentLinkOwnerId != null)
			{
				// OwnerGroup given, use this instead
				ownerGroup = ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataOwnerGroup_C, ts_DataOwnerGroup>(newAttachmentLinkOwnerId.Value);
				if (ownerGroup == null)
				{
					var errorMessage = $"Unknown owner group or permission denied. OwnerId = {newAttachmentLinkOwnerId.Value}.";
					m_log.Error(errorMessage);
					return OperationResult.Failed(errorMessage);
				}
			}
			if (ownerGroup == null)
			{
				// no owner group specified from the outside, best guess is current owner of parent
				ownerGroup = attachmentParent.OwnerGroup;
			}

			var permission = user.GetUserGroup(ownerGroup, ts_DataPermission.ts_PermissionArea.DocumentOwner);
			if (permission == null
				|| !permission.HasWriteRight)
			{
				var errorMessage = $"Permission denied to create attachment links for owner {ownerGroup.Name} (ID {ownerGroup.OwnerGroupId}).";
				// Denial is logged at info level, while an unknown owner id above is logged as an
				// error.
				m_log.Info(errorMessage);
				return OperationResult.Failed(errorMessage);
			}
			return OperationResult.Succeeded();
		}

		protected override int GetAttachmentId(ts_DataProductionAttachment attachmentLink)
		{
			return attachmentLink.AttachmentId;
		}

		protected override ts_DataProduction GetAttachmentParent(int attachmentParentId)
		{
			// Returns null when no production has this id.
			return (new ts_DataProduction_C(ts_evt.aktConnection, attachmentParentId)).FirstOrDefault();
		}

		protected override IEnumerable<ts_DataProduction> GetAttachmentParents(int[] attachmentParentIds)
		{
			// The ids are joined into one comma-separated filter value, so ids 3 and 7 become
			// "3,7".
			var filter = new ProductionFilter
			{
				ProductionIds = attachmentParentIds.JoinToString(",")
			};
			return new ts_DataProduction_C(ts_evt.aktConnection, filter, null);
		}

		protected override IEnumerable<ts_DataProductionAttachment> GetAttachmentLinks(ts_DataProduction attachmentParent, ts_DataUser user)
		{
			// The user is passed to the link collection together with the production.
			return new ts_DataProductionAttachment_C(ts_evt.aktConnection, user, attachmentParent);
		}

		protected override IEnumerable<ts_DataProductionAttachment> GetAttachmentLinks(IEnumerable<ts_DataProduction> attachmentParents, ts_DataUser user)
		{
			return new ts_DataProductionAttachment_C(ts_evt.aktConnection, user, attachmentParents);
		}

		#endregion AttachmentService Overrides

		#region ResponseMappers

		/// <summary>
		/// Tuple overload so the mapper can be used directly as a method group in Select.
		/// </summary>
		private static ProductionAttachment GetProductionAttachment((ts_DataProductionAttachment productionAttachment, ts_DataAttachment attachment) tuple)
		{
			return GetProductionAttachment(tuple.productionAttachment, tuple.attachment);
		}

		/// <summary>
		/// Merges the link and attachment into one contract: CreatedOn takes the earlier creation
		/// time and LastModifiedOn the later change. Example: attachment created at 09:00 and link
		/// at 10:00 gives 09:00; attachment changed at 12:00 and link at 11:00 gives 12:00.
		/// </summary>
		private static ProductionAttachment GetProductionAttachment(ts_DataProductionAttachment productionAttachment, ts_DataAttachment attachment)
		{
			return new ProductionAttachment
			{
				ProductionId = productionAttachment.ProductionId,
				Name = attachment.AttachmentName,
				ProductionAttachmentId = productionAttachment.ProductionAttachmentsId,
				CreatedOn = ts_DateTime.Min(attachment.CreateAt, productionAttachment.CreateAt),
				LastModifiedOn = ts_DateTime.Max(attachment.LastModified, productionAttachment.LastModified),
				FileLength = attachment.FileLength,
				Note = productionAttachment.Note,
				Sort = productionAttachment.Sort,
				OriginalFileName = attachment.OriginalFileName,
				OwnerId = productionAttachment.OwnerGroupId,
				CategoryId = productionAttachment.ProductionAttachmentCategoryId
			};
		}

		/// <summary>
		/// WCF calls this static method to configure the service host; new hides the base version
		/// so HTTP setup is applied for IProductionAttachmentService with Settings.Default.
		/// </summary>
		public static new void Configure(ServiceConfiguration config)
		{
			Configuration.ConfigureServiceForHttp<IProductionAttachmentService>(config, Settings.Default);
		}

		#endregion ResponseMappers
	}
}
