/*
 * Serves order attachments over a per-call WCF endpoint. Every public operation first initializes
 * the framework and resolves the authenticated user. It then hands the order or attachment id to a
 * generic method of the AttachmentService base class and maps the returned link/attachment pairs
 * into OrderAttachment contracts. The overrides in the region supply the order-specific hooks the
 * base relies on: loading an order, listing and creating its link rows, and granting read or write
 * access through cost-center owner groups or cash-fund ownership. Failures are reported by
 * returning a response with Success false and a message.
 */
using Common.Logging;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using Jalbeno.Core;
using Jalbeno.Core.Settings;
using Jalbeno.DataClasses;
using Jalbeno.DataClasses.Budget;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Security;
using Jalbeno.Framework;
using Jalbeno.Framework.Annotations;
using Jalbeno.Framework.Tools;
using Jalbeno.WCF.AttachmentService.Contracts.DataContracts;
using Jalbeno.WCF.AttachmentService.Contracts.MessageContracts;
using Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts;
using Jalbeno.WCF.Common;

namespace Jalbeno.WCF.AttachmentService.Implementations {
    [VerifyDatabaseIdentifier]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    public class OrderAttachmentService : AttachmentService<ts_DataOrder, ts_DataOrderAttachment, ts_DataOrderAttachment_C>, IOrderAttachmentService {
        private readonly ILog m_log;

        /// <summary>
        /// Both dependencies are forwarded to the base constructor, and the logger is also kept in
        /// m_log.
        /// </summary>
        public OrderAttachmentService(ISettingsService settingsService, ILog log)
            : base(settingsService, log) {
            m_log = log;
        }

        /// <summary>
        /// Returns the metadata of one order attachment link. A missing user yields the fixed
        /// "Unknown User." message, while a failure from the base lookup forwards the base's own
        /// message.
        /// </summary>
        public GetOrderAttachmentResponse GetOrderAttachment(GetOrderAttachmentRequest request) {
            // Every operation calls this before resolving the user or touching order data.
            Jalbenov4Utilities.Initialize();

            var opUser = GetAuthenticatedUser();
            if(!opUser.Success)
                return new GetOrderAttachmentResponse {
                    Success = false, Message = "Unknown User."
                };

            // The base resolves both the link row and its attachment record for this user, and the
            // pair is passed on to the two-argument mapper.
            var opAttachment = GetAttachmentAndAttachmentLink(request.OrderAttachmentId, opUser.ReturnValue);
            if(!opAttachment.Success)
                return new GetOrderAttachmentResponse {
                    Success = false, Message = opAttachment.Message
                };

            return new GetOrderAttachmentResponse {
                OrderAttachment = GetOrderAttachment(opAttachment.ReturnValue), Success = true
            };
        }

        /// <summary>
        /// Lists all attachments of one order, identified by the order id rather than an attachment
        /// link id.
        /// </summary>
        public GetOrderAttachmentsResponse GetOrderAttachments(GetOrderAttachmentsRequest request) {
            Jalbenov4Utilities.Initialize();

            var opUser = GetAuthenticatedUser();
            if(!opUser.Success)
                return new GetOrderAttachmentsResponse {
                    Success = false, Message = "Unknown User."
                };

            var opAttachments = GetParentsAttachmentsAndAttachmentLinks(request.OrderId, opUser.ReturnValue);
            if(!opAttachments.Success)
                return new GetOrderAttachmentsResponse {
                    Success = false, Message = opAttachments.Message
                };

            // The method group resolves to the one-parameter tuple overload of GetOrderAttachment,
            // so each (link, attachment) pair becomes one contract.
            return new GetOrderAttachmentsResponse {
                OrderAttachments = opAttachments.ReturnValue.Select(GetOrderAttachment).ToArray(), Success = true
            };
        }

        /// <summary>
        /// Streams the stored file content, passing RangeFrom and RangeTo unchanged to the base for
        /// partial reads.
        /// </summary>
        public GetOrderAttachmentDataResponse GetOrderAttachmentData(GetOrderAttachmentDataRequest request) {
            Jalbenov4Utilities.Initialize();

            var opUser = GetAuthenticatedUser();
            // Both failure paths set an empty MemoryStream, so the Stream of this response is
            // never null, even when Success is false.
            if(!opUser.Success)
                return new GetOrderAttachmentDataResponse {
                    Success = false, Message = "Unknown User.", Stream = new MemoryStream()
                };

            var opStream = GetAttachmentData(request.OrderAttachmentId, opUser.ReturnValue, request.RangeFrom, request.RangeTo);
            if(!opStream.Success)
                return new GetOrderAttachmentDataResponse {
                    Success = false, Message = opStream.Message, Stream = new MemoryStream()
                };

            return new GetOrderAttachmentDataResponse {
                Success = true, Stream = opStream.ReturnValue
            };
        }

        /// <summary>
        /// Stores a new file under the order and returns the created link as a contract.
        /// </summary>
        public AddOrderAttachmentResponse AddOrderAttachment(AddOrderAttachmentRequest request) {
            Jalbenov4Utilities.Initialize();

            var opUser = GetAuthenticatedUser();
            if(!opUser.Success)
                return new AddOrderAttachmentResponse {
                    Success = false, Message = "Unknown User."
                };

            var opAttachment = AddAttachmentAndAttachmentLink(request.OrderId, opUser.ReturnValue, request.FileName, request.Stream);
            // Unlike the other operations, this one replaces the base's failure message with the
            // fixed text "AddAttachment Failed".
            if(!opAttachment.Success)
                return new AddOrderAttachmentResponse { 
                    Success = false, Message = "AddAttachment Failed"
                };

            return new AddOrderAttachmentResponse { 
                Success = true,
                OrderAttachment = GetOrderAttachment(opAttachment.ReturnValue)
            };
        }

        /// <summary>
        /// Removes one attachment link, located by its OrderAttachmentId.
        /// </summary>
        public DeleteOrderAttachmentResponse DeleteOrderAttachment(DeleteOrderAttachmentRequest request) {
            Jalbenov4Utilities.Initialize();

            var opUser = GetAuthenticatedUser();
            if(!opUser.Success)
                return new DeleteOrderAttachmentResponse {
                    Success = false, Message = "Unknown User."
                };

            var opResult = DeleteAttachmentAndAttachmentLink(request.OrderAttachmentId, opUser.ReturnValue);
            if(!opResult.Success)
                return new DeleteOrderAttachmentResponse {
                    Success = false,
                    Message = opResult.Message
                };

            return new DeleteOrderAttachmentResponse { 
                Success = true
            };
        }

        /// <summary>
        /// Removes every attachment of the order given by OrderId in one base call.
        /// </summary>
        public DeleteOrderAttachmentsResponse DeleteOrderAttachments(DeleteOrderAttachmentsRequest request) {
            Jalbenov4Utilities.Initialize();

            var opUser = GetAuthenticatedUser();
            if(!opUser.Success)
                return new DeleteOrderAttachmentsResponse {
                    Success = false, Message = "Unknown User."
                };

            var opResult = DeleteAllAttachments(request.OrderId, opUser.ReturnValue);
            if(!opResult.Success)
                return new DeleteOrderAttachmentsResponse {
                    Success = false,
                    Message = opResult.Message
                };

            return new DeleteOrderAttachmentsResponse { 
                Success = true
            };
        }

        /// <summary>
        /// Changes only metadata, not file content: the name, the note and the sort order.
        /// </summary>
        public UpdateOrderAttachmentResponse UpdateOrderAttachment(UpdateOrderAttachmentRequest request) {
            Jalbenov4Utilities.Initialize();

            var opUser = GetAuthenticatedUser();
            if(!opUser.Success)
                return new UpdateOrderAttachmentResponse {
                    Success = false, Message = "Unknown User."
                };

            // request.OrderAttachment is dereferenced without a null check, so it must be present.
            // The callback writes Name to the attachment record, while Note and Sort go to the
            // order link row.
            var opAttachment = UpdateAttachmentAndAttachmentLink(request.OrderAttachment.OrderAttachmentId, opUser.ReturnValue, (attachment, attachmentLink) => {
                attachment.AttachmentName = request.OrderAttachment.Name;

                attachmentLink.Note = request.OrderAttachment.Note;
                attachmentLink.Sort = request.OrderAttachment.Sort;
            });

            if(!opAttachment.Success)
                return new UpdateOrderAttachmentResponse {
                    Success = false, Message = opAttachment.Message
                };

            return new UpdateOrderAttachmentResponse {
                Success = true,
                OrderAttachment = GetOrderAttachment(opAttachment.ReturnValue)
            };
        }

        /// <summary>
        /// Replaces the file content and file name of an existing attachment. The contract is
        /// rebuilt from whatever the base returns.
        /// </summary>
        public UpdateOrderAttachmentDataResponse UpdateOrderAttachmentData(UpdateOrderAttachmentDataRequest request) {
            Jalbenov4Utilities.Initialize();

            var opUser = GetAuthenticatedUser();
            if(!opUser.Success)
                return new UpdateOrderAttachmentDataResponse {
                    Success = false, Message = "Unknown User."
                };

            var opAttachment = UpdateAttachmentData(request.OrderAttachmentId, opUser.ReturnValue, request.FileName, request.Stream);
            if(!opAttachment.Success)
                return new UpdateOrderAttachmentDataResponse {
                    Success = false, Message = opAttachment.Message
                };

            return new UpdateOrderAttachmentDataResponse {
                Success = true,
                OrderAttachment = GetOrderAttachment(opAttachment.ReturnValue)
            };
        }

        /// <summary>
        /// Reports whether an order has any attachments at all.
        /// </summary>
        public HasOrderAttachmentsResponse HasOrderAttachments(HasOrderAttachmentsRequest request) {
            Jalbenov4Utilities.Initialize();

            var opUser = GetAuthenticatedUser();
            if(!opUser.Success)
                return new HasOrderAttachmentsResponse {
                    Success = false, Message = "Unknown User."
                };

            // Unlike the other operations, the resolved user is not passed here, so the result
            // depends only on the order id once a user has been authenticated.
            var opResult = AttachmentParentHasAttachments(request.OrderId);
            if(!opResult.Success)
                return new HasOrderAttachmentsResponse {
                    Success = false, Message = opResult.Message
                };

            return new HasOrderAttachmentsResponse { 
                Success = true, HasAttachments = opResult.ReturnValue
            };
        }

        #region Implementation of AttachmentService
        /// <summary>
        /// The base uses this category name to keep order attachments apart in storage.
        /// </summary>
        protected override string AttachmentStorageCategory { get { return "Orders"; } }

        /// <summary>
        /// Builds a new link row from the data cache, filling in the attachment id and the parent's
        /// OrderId. Note starts as null, and attachmentOwnerId is ignored.
        /// </summary>
        protected override ts_DataOrderAttachment CreateNewAttachmentLink(ts_DataOrder attachmentParent, int attachmentId, int? attachmentOwnerId) {
            var returnValue = ts_evt.DataCache.GetDataNew<ts_DataOrderAttachment_C, ts_DataOrderAttachment>();
            returnValue.AttachmentId = attachmentId;
            returnValue.Note = null;
            returnValue.OrderId = attachmentParent.OrderId;

            return returnValue;
        }

        /// <summary>
        /// Read access is granted in two ways. The first is when the order's cost center shares at
        /// least one owner group with the user's Budget-area groups, regardless of HasWriteRight.
        /// For example, a user whose Budget groups are {G} may read an order whose cost center is
        /// owned by {G, H}. The second is when the user owns the order's cash fund. Every other
        /// case returns "Permission denied".
        /// </summary>
        protected override OperationResult CanReadAttachmentLinks(ts_DataOrder attachmentParent, ts_DataUser user) {
            // get costcenter
            var costCenter = attachmentParent.CostCenter;

            // if the cost center != null and it has a corresponding owning group -> read access for all users with read access to this group
            if(costCenter != null) {
                // get all user groups with read access for budget
                List<ts_DataOwnerGroup> userOwnerGroups = user.UserGroups.Where(n => n.PermissionArea == ts_DataPermission.ts_PermissionArea.Budget).Select(n => n.OwnerGroup).ToList();

                // return true if we have an intersection of the user groups with read access and the groups associated with the cost center
                if(costCenter.OwnerGroups.Intersect(userOwnerGroups).Any())
                    return OperationResult.Succeeded();
            }

            // if the order has a corresponding cashfund we check if the current user is the owner of the cashfund
            if (attachmentParent.CashFund != null && attachmentParent.CashFund.OwnerUserId == user.UserID)
                return OperationResult.Succeeded();

            return OperationResult.Failed("Permission denied");
        }

        /// <summary>
        /// Loads the order that a link row points to. The result is null when no order with that
        /// OrderId exists.
        /// </summary>
        [CanBeNull]
        protected override ts_DataOrder GetAttachmentParent(ts_DataOrderAttachment attachmentLink) {
            return new ts_DataOrder_C(ts_evt.aktConnection, attachmentLink.OrderId).FirstOrDefault();
        }

        /// <summary>
        /// Follows the same two routes as CanReadAttachmentLinks, but only Budget groups with
        /// HasWriteRight count. A user whose only matching group is read-only is therefore refused
        /// unless they own the cash fund. newAttachmentLinkOwnerId is not consulted.
        /// </summary>
        protected override OperationResult CanWriteAttachmentLinks(ts_DataOrder attachmentParent, ts_DataUser user, int? newAttachmentLinkOwnerId) {
            // get costcenter
            var costCenter = attachmentParent.CostCenter;

            // if the cost center != null and it has a corresponding owning group -> write access for all users with write access to this group
            if(costCenter != null) {
                // get all user groups with write access for budget
                List<ts_DataOwnerGroup> userOwnerGroups = user.UserGroups.Where(n => n.PermissionArea == ts_DataPermission.ts_PermissionArea.Budget && n.HasWriteRight).Select(n => n.OwnerGroup).ToList();

                // return true if we have an intersection of the user groups with write access and the groups associated with the cost center
                if(costCenter.OwnerGroups.Intersect(userOwnerGroups).Any())
                    return OperationResult.Succeeded();
            }

            // if the order has a corresponding cashfund we check if the current user is the owner of the cashfund
            if (attachmentParent.CashFund != null && attachmentParent.CashFund.OwnerUserId == user.UserID)
                return OperationResult.Succeeded();

            return OperationResult.Failed("Permission denied");
        }

        protected override int GetAttachmentId(ts_DataOrderAttachment attachmentLink) {
            return attachmentLink.AttachmentId;
        }

        /// <summary>
        /// Returns the first order matching the id, or the type's default value when none matches.
        /// </summary>
        protected override ts_DataOrder GetAttachmentParent(int attachmentParentId) {
            return new ts_DataOrder_C(ts_evt.aktConnection, attachmentParentId).FirstOrDefault();
        }

        /// <summary>
        /// Returns every link row of the order. The user parameter does not filter the result here.
        /// </summary>
        protected override IEnumerable<ts_DataOrderAttachment> GetAttachmentLinks(ts_DataOrder attachmentParent, ts_DataUser user) {
            return new ts_DataOrderAttachment_C(ts_evt.aktConnection, attachmentParent);
        }
        #endregion
        
        /// <summary>
        /// Unpacks the tuple so that it can be used as a Select selector over the base's (link,
        /// attachment) pairs.
        /// </summary>
        private static OrderAttachment GetOrderAttachment((ts_DataOrderAttachment, ts_DataAttachment) tuple) {
            return GetOrderAttachment(tuple.Item1, tuple.Item2);
        }

        /// <summary>
        /// Merges the link row and the attachment record into one contract. CreatedOn takes the
        /// earlier of the two creation times and LastModifiedOn the later of the two modification
        /// times. For example, if the attachment was created at t1 and the link at t3, CreatedOn is
        /// t1. If the attachment was modified at t5 and the link at t4, LastModifiedOn is t5.
        /// </summary>
        private static OrderAttachment GetOrderAttachment(ts_DataOrderAttachment orderAttachment, ts_DataAttachment attachment) {
            return new OrderAttachment {
                OrderId = orderAttachment.OrderId,
                Name = attachment.AttachmentName,
                OrderAttachmentId = orderAttachment.OrderAttachmentId,
                CreatedOn = ts_DateTime.Min(attachment.CreateAt, orderAttachment.CreateAt),
                LastModifiedOn = ts_DateTime.Max(attachment.LastModified, orderAttachment.LastModified),
                FileLength = attachment.FileLength,
                Note = orderAttachment.Note,
                Sort = orderAttachment.Sort,
                OriginalFileName = attachment.OriginalFileName
            };
        }

        /// <summary>
        /// WCF invokes this static Configure method on the service type to set up its host, and it
        /// delegates to the shared HTTP configuration with the default settings.
        /// </summary>
        public static void Configure(ServiceConfiguration config) {
            Configuration.ConfigureServiceForHttp<IOrderAttachmentService>(config, Common.Properties.Settings.Default);
        }
    }
}
