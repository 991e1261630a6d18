using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using Common.Logging;
using Jalbeno.Core;
using Jalbeno.Core.Settings;
using Jalbeno.DataClasses;
using Jalbeno.DataClasses.Security;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Dispo;
using Jalbeno.Framework;
using Jalbeno.Framework.Annotations;
using Jalbeno.Framework.Logging.Core;
using Jalbeno.Framework.Tools;
using Jalbeno.WCF.AttachmentService.Contracts.DataContracts;
using Jalbeno.WCF.AttachmentService.Contracts.MessageContracts;
using Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts;
using Jalbeno.WCF.Common;
using IStageAttachmentService = Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts.IStageAttachmentService;


namespace Jalbeno.WCF.AttachmentService.Implementations
{
  [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
  [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
  [VerifyDatabaseIdentifier]
  public class StageAttachmentService
    : AttachmentService<Jalbeno.DataClasses.Dispo.ts_DataLocation, Jalbeno.DataClasses.ts_DataLocationAttachment, Jalbeno.DataClasses.ts_DataLocationAttachment_C>, IStageAttachmentService
  {
    private readonly ILog m_log;

    public StageAttachmentService(ISettingsService settingsService, ILog log)
      : base(settingsService, log)
    {
      this.m_log = log;
    }

    public GetStageAttachmentResponse GetStageAttachment(
      GetStageAttachmentRequest request)
    {
      Jalbenov4Utilities.Initialize();
      var userResult = GetAuthenticatedUser();
      if (!userResult.Success)
      {
        return new GetStageAttachmentResponse { Success = false, Message = "Unknown User." };
      }

      var attachment = GetAttachmentAndAttachmentLink(request.StageAttachmentId, userResult.ReturnValue);
      if (!attachment.Success)
      {
	      return new GetStageAttachmentResponse { Success = false, Message = attachment.Message };
      }
      return new GetStageAttachmentResponse { StageAttachment = GetStageAttachment(attachment.ReturnValue), Success = true };
    }

    public GetStageAttachmentsResponse GetStageAttachments(
      GetStageAttachmentsRequest request)
    {
      Jalbenov4Utilities.Initialize();
      var userResult = GetAuthenticatedUser();
      if (!userResult.Success)
      {
        return new GetStageAttachmentsResponse { Success = false, Message = "Unknown User." };
      }

      var attachments = GetParentsAttachmentsAndAttachmentLinks(request.StageId, userResult.ReturnValue);
      if (!attachments.Success)
      {
	      return new GetStageAttachmentsResponse { Success = false, Message = attachments.Message };
      }
      return new GetStageAttachmentsResponse { StageAttachments = attachments.ReturnValue.Select(GetStageAttachment).ToArray(), Success = true };
    }

    public GetStageAttachmentDataResponse GetStageAttachmentData(
      GetStageAttachmentDataRequest request)
    {
      Jalbenov4Utilities.Initialize();
      var userResult = GetAuthenticatedUser();
      if (!userResult.Success)
      {
        return new GetStageAttachmentDataResponse { Success = false, Message = "Unknown User.", Stream = new MemoryStream() };
      }

      var attachment = GetAttachmentData(request.StageAttachmentId, userResult.ReturnValue, request.RangeFrom, request.RangeTo);
      if (!attachment.Success)
      {
	      return new GetStageAttachmentDataResponse { Success = false, Message = attachment.Message, Stream = new MemoryStream() };
      }
      return new GetStageAttachmentDataResponse {Success = true,  Stream = attachment.ReturnValue };
    }

    public AddStageAttachmentResponse AddStageAttachment(
			AddStageAttachmentRequest request)
		{
			Jalbenov4Utilities.Initialize();
			var userResult = GetAuthenticatedUser();
			if (!userResult.Success)
			{
				return new AddStageAttachmentResponse { Success = false, Message = "Unknown User." };
			}

			var attachment = AddAttachmentAndAttachmentLink(request.StageId, userResult.ReturnValue, request.FileName, request.Stream);
			if (!attachment.Success)
			{
				return new AddStageAttachmentResponse { Success = false, Message = "AddAttachment Failed" };
			}
			return new AddStageAttachmentResponse {Success = true, StageAttachment = GetStageAttachment(attachment.ReturnValue)};
		}

    public DeleteStageAttachmentResponse DeleteStageAttachment(
      DeleteStageAttachmentRequest request)
    {
      Jalbenov4Utilities.Initialize();
      var userResult = GetAuthenticatedUser();
      if (!userResult.Success)
      {
        return new DeleteStageAttachmentResponse { Success = false, Message = "Unknown User." };
      }

      var deleteCall = DeleteAttachmentAndAttachmentLink(request.StageAttachmentId, userResult.ReturnValue);
      if (!deleteCall.Success)
      {
	      return new DeleteStageAttachmentResponse { Success = false, Message = deleteCall.Message };
      }
      return new DeleteStageAttachmentResponse { Success = true };
    }

    public UpdateStageAttachmentResponse UpdateStageAttachment(
	    UpdateStageAttachmentRequest request)
    {
	    Jalbenov4Utilities.Initialize();
	    var userResult = GetAuthenticatedUser();
	    if (!userResult.Success)
	    {
		    return new UpdateStageAttachmentResponse { Success = false, Message = "Unknown User." };
	    }

	    var updateCall = UpdateAttachmentAndAttachmentLink(request.StageAttachment.StageAttachmentId, userResult.ReturnValue, (attachment, attachmentLink) =>
	    {
		    attachment.AttachmentName = request.StageAttachment.Name;
		    attachmentLink.Note = request.StageAttachment.Note;
		    attachmentLink.Sort = request.StageAttachment.Sort;
	    });
	    if (!updateCall.Success)
	    {
		    return new UpdateStageAttachmentResponse { Success = false, Message = updateCall.Message };
	    }
	    return new UpdateStageAttachmentResponse {Success = true, StageAttachment = GetStageAttachment(updateCall.ReturnValue)};
    }

    public UpdateStageAttachmentDataResponse UpdateStageAttachmentData(UpdateStageAttachmentDataRequest request)
    {
	    Jalbenov4Utilities.Initialize();
	    var userResult = GetAuthenticatedUser();
	    if (!userResult.Success)
	    {
		    return new UpdateStageAttachmentDataResponse { Success = false, Message = "Unknown User." };
	    }

	    var updateCall = UpdateAttachmentData(request.StageAttachmentId, userResult.ReturnValue, request.FileName, request.Stream);
	    if (!updateCall.Success)
	    {
		    return new UpdateStageAttachmentDataResponse { Success = false, Message = updateCall.Message };
	    }
	    return new UpdateStageAttachmentDataResponse {Success = true, StageAttachment = GetStageAttachment(updateCall.ReturnValue)};
    }

    public HasStageAttachmentsResponse HasStageAttachments(HasStageAttachmentsRequest request)
    {
	    Jalbenov4Utilities.Initialize();
	    var userResult = GetAuthenticatedUser();
	    if (!userResult.Success)
	    {
		    return new HasStageAttachmentsResponse { Success = false, Message = "Unknown User." };
	    }

	    var attachment = AttachmentParentHasAttachments(request.StageId);
	    if (!attachment.Success)
	    {
		    return new HasStageAttachmentsResponse { Success = false, Message = attachment.Message };
	    }
	    return new HasStageAttachmentsResponse { Success = true, HasAttachments = attachment.ReturnValue };
    }

    protected override string AttachmentStorageCategory => "StageAttachments";

    protected override ts_DataLocationAttachment CreateNewAttachmentLink(ts_DataLocation attachmentParent, int attachmentId, int? attachmentOwnerId)
      {
			var pt = Jalbeno.DataClasses.Global.ts_evt.DataCache.GetDataNew<ts_DataLocationAttachment_C, ts_DataLocationAttachment>();
	      pt.AttachmentId = attachmentId;
	      pt.Note = null;
	      pt.LocationId = attachmentParent.LocationId;
	      return pt;
      }

    protected override OperationResult CanReadAttachmentLinks(ts_DataLocation attachmentParent, ts_DataUser user)
    {
	    return OperationResult.Succeeded();
	}

    [CanBeNull]
    protected override ts_DataLocation GetAttachmentParent(ts_DataLocationAttachment attachmentLink)
    {
			var result = new ts_DataLocation_C(ts_evt.aktConnection, attachmentLink.LocationId).FirstOrDefault();
	    return result;
    }

    protected override OperationResult CanWriteAttachmentLinks(ts_DataLocation attachmentParent, ts_DataUser user, int? newAttachmentLinkOwnerId)
    {
	    return OperationResult.Succeeded();
	}

    protected override int GetAttachmentId(ts_DataLocationAttachment attachmentLink)
    {
	    return attachmentLink.AttachmentId;
    }

    protected override ts_DataLocation GetAttachmentParent(int attachmentParentId)
    {
			var result = ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataLocation_C, ts_DataLocation>(attachmentParentId);
	    return result;
    }

    protected override IEnumerable<ts_DataLocation> GetAttachmentParents(int[] attachmentParentIds)
    {
	    var result = ts_evt.DataCache.GetDataByPrimaryKeys<ts_DataLocation_C, ts_DataLocation>(attachmentParentIds);
	    return result;
    }

    protected override IEnumerable<ts_DataLocationAttachment> GetAttachmentLinks(ts_DataLocation attachmentParent, ts_DataUser user)
    {
			var result = new ts_DataLocationAttachment_C(ts_evt.aktConnection, attachmentParent);
	    return result;
    }

    private static StageAttachment GetStageAttachment((ts_DataLocationAttachment attachmentLink, ts_DataAttachment attachment) tuple)
    {
	    return GetStageAttachment(tuple.attachmentLink, tuple.attachment);
    }

    private static StageAttachment GetStageAttachment(ts_DataLocationAttachment StageAttachment, ts_DataAttachment attachment)
    {
      return new StageAttachment
      {
        StageId = StageAttachment.LocationId,
        Name = attachment.AttachmentName,
        StageAttachmentId = StageAttachment.StageAttachmentId,
        CreatedOn = ts_DateTime.Min(attachment.CreateAt, StageAttachment.CreateAt),
        LastModifiedOn = ts_DateTime.Max(attachment.LastModified, StageAttachment.LastModified),
        FileLength = attachment.FileLength,
        Note = StageAttachment.Note,
        Sort = StageAttachment.Sort,
        OriginalFileName = attachment.OriginalFileName
      };
    }

    public static void Configure(ServiceConfiguration config)
    {
	    Configuration.ConfigureServiceForHttp<IStageAttachmentService>(config, Jalbeno.WCF.Common.Properties.Settings.Default);
    }
  }
}
