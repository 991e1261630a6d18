/*
 * Serves stage attachments over a per-call WCF service by fitting the generic AttachmentService
 * base to locations (ts_DataLocation) and their attachment links (ts_DataLocationAttachment).
 * Every public operation follows the same order. It initializes the shared utilities, resolves the
 * caller through GetAuthenticatedUser, hands the work to a base-class helper, and maps that
 * helper's result into a response contract. The protected overrides give the base the storage
 * category, how to create, load and list links and parents, and the read and write permission
 * checks, which here always succeed. The static GetStageAttachment mappers turn a link and its
 * attachment row into the StageAttachment contract.
 */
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
    /// <summary>
    /// Holds the same logger that is passed to the base constructor.
    /// </summary>
    private readonly ILog m_log;

    public StageAttachmentService(ISettingsService settingsService, ILog log)
      : base(settingsService, log)
    {
      this.m_log = log;
    }

    public GetStageAttachmentResponse GetStageAttachment(
      GetStageAttachmentRequest request)
    {
      // Runs first in every operation, before authentication or any data access, because PerCall
      // gives each request a fresh instance.
      Jalbenov4Utilities.Initialize();
      var userResult = GetAuthenticatedUser();
      if (!userResult.Success)
      {
        // An authentication failure always returns this fixed text rather than any message from
        // the user lookup.
        return new GetStageAttachmentResponse { Success = false, Message = "Unknown User." };
      }

      // On success the helper returns the link together with its attachment row as a tuple, which
      // the tuple overload of GetStageAttachment maps.
      var getAttachmentResult = GetAttachmentAndAttachmentLink(request.StageAttachmentId, userResult.ReturnValue);
      if (!getAttachmentResult.Success)
      {
	      return new GetStageAttachmentResponse { Success = false, Message = getAttachmentResult.Message };
      }
      return new GetStageAttachmentResponse { StageAttachment = GetStageAttachment(getAttachmentResult.ReturnValue), Success = true };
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

      var getAttachmentsResult = GetParentsAttachmentsAndAttachmentLinks(request.StageId, userResult.ReturnValue);
      if (!getAttachmentsResult.Success)
      {
	      return new GetStageAttachmentsResponse { Success = false, Message = getAttachmentsResult.Message };
      }
      // The tuple overload is used as a method group here, so a stage with no links yields an
      // empty array rather than null.
      return new GetStageAttachmentsResponse { StageAttachments = getAttachmentsResult.ReturnValue.Select(GetStageAttachment).ToArray(), Success = true };
    }

    public GetStageAttachmentDataResponse GetStageAttachmentData(
      GetStageAttachmentDataRequest request)
    {
      Jalbenov4Utilities.Initialize();
      var userResult = GetAuthenticatedUser();
      if (!userResult.Success)
      {
        // Every failure path still sets an empty MemoryStream, so Stream is never null in a
        // response.
        return new GetStageAttachmentDataResponse { Success = false, Message = "Unknown User.", Stream = new MemoryStream() };
      }

      // RangeFrom and RangeTo pass straight through to the base, which returns the stream for that
      // range; this method does not wrap or copy it.
      var getAttachmentDataResult = GetAttachmentData(request.StageAttachmentId, userResult.ReturnValue, request.RangeFrom, request.RangeTo);
      if (!getAttachmentDataResult.Success)
      {
	      return new GetStageAttachmentDataResponse { Success = false, Message = getAttachmentDataResult.Message, Stream = new MemoryStream() };
      }
      return new GetStageAttachmentDataResponse {Success = true,  Stream = getAttachmentDataResult.ReturnValue };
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

			// The uploaded stream and file name go to the base, which creates both the attachment
			// and a link made by CreateNewAttachmentLink.
			var addAttachmentResult = AddAttachmentAndAttachmentLink(request.StageId, userResult.ReturnValue, request.FileName, request.Stream);
			if (!addAttachmentResult.Success)
			{
				// Unlike the other operations, a failed add reports this fixed text instead of the
				// helper's message.
				return new AddStageAttachmentResponse { Success = false, Message = "AddAttachment Failed" };
			}
			return new AddStageAttachmentResponse {Success = true, StageAttachment = GetStageAttachment(addAttachmentResult.ReturnValue)};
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

	    // The base loads the attachment and link, then applies this lambda. Name goes on the
	    // attachment row, while Note and Sort go on the stage-specific link.
	    // request.StageAttachment must be non-null.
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

	    // Replaces the stored content and file name of the existing attachment and returns the
	    // updated pair for mapping.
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

	    // The caller only has to be authenticated; the existence check itself receives just the
	    // stage id and no user.
	    var hasAttachmentsResult = AttachmentParentHasAttachments(request.StageId);
	    if (!hasAttachmentsResult.Success)
	    {
		    return new HasStageAttachmentsResponse { Success = false, Message = hasAttachmentsResult.Message };
	    }
	    return new HasStageAttachmentsResponse { Success = true, HasAttachments = hasAttachmentsResult.ReturnValue };
    }

    /// <summary>
    /// Category name the base uses to keep these attachments apart from other attachment kinds in
    /// storage.
    /// </summary>
    protected override string AttachmentStorageCategory => "StageAttachments";

    protected override ts_DataLocationAttachment CreateNewAttachmentLink(ts_DataLocation attachmentParent, int attachmentId, int? attachmentOwnerId)
      {
			// Creates a fresh link row from the data cache; Note is cleared and LocationId is
			// copied from the parent, while attachmentOwnerId is not used.
			var attachmentLink = Jalbeno.DataClasses.Global.ts_evt.DataCache.GetDataNew<ts_DataLocationAttachment_C, ts_DataLocationAttachment>();
	      attachmentLink.AttachmentId = attachmentId;
	      attachmentLink.Note = null;
	      attachmentLink.LocationId = attachmentParent.LocationId;
	      return attachmentLink;
      }

    /// <summary>
    /// Any authenticated user may read the links of any stage.
    /// </summary>
    protected override OperationResult CanReadAttachmentLinks(ts_DataLocation attachmentParent, ts_DataUser user)
    {
	    return OperationResult.Succeeded();
	}

    /// <summary>
    /// Returns null when no location row matches the link's LocationId.
    /// </summary>
    [CanBeNull]
    protected override ts_DataLocation GetAttachmentParent(ts_DataLocationAttachment attachmentLink)
    {
	    // Reads through the active connection, unlike the id-based overload below, which goes
	    // through the data cache.
	    return new ts_DataLocation_C(ts_evt.aktConnection, attachmentLink.LocationId).FirstOrDefault();
    }

    /// <summary>
    /// Writes are allowed unconditionally; neither the user nor newAttachmentLinkOwnerId is
    /// consulted.
    /// </summary>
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
	    // Returns null (the default) when no location has this primary key.
	    return ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataLocation_C, ts_DataLocation>(attachmentParentId);
    }

    protected override IEnumerable<ts_DataLocation> GetAttachmentParents(int[] attachmentParentIds)
    {
	    // Bulk lookup through the cache; ids with no matching row are simply absent from the
	    // result.
	    return ts_evt.DataCache.GetDataByPrimaryKeys<ts_DataLocation_C, ts_DataLocation>(attachmentParentIds);
    }

    protected override IEnumerable<ts_DataLocationAttachment> GetAttachmentLinks(ts_DataLocation attachmentParent, ts_DataUser user)
    {
	    // The collection is built from the parent over the active connection; the user does not
	    // filter the links.
	    return new ts_DataLocationAttachment_C(ts_evt.aktConnection, attachmentParent);
    }

    /// <summary>
    /// Lets Select over the base's tuple results use a method group.
    /// </summary>
    private static StageAttachment GetStageAttachment((ts_DataLocationAttachment attachmentLink, ts_DataAttachment attachment) tuple)
    {
	    return GetStageAttachment(tuple.attachmentLink, tuple.attachment);
    }

    private static StageAttachment GetStageAttachment(ts_DataLocationAttachment locationAttachment, ts_DataAttachment attachment)
    {
      // CreatedOn takes the earlier of the two creation times and LastModifiedOn the later of the
      // two change times. For example, an attachment created at 09:00 and linked at 10:00 gives
      // CreatedOn 09:00. If its content was replaced at 12:00 and its note edited at 11:00,
      // LastModifiedOn is 12:00.
      return new StageAttachment
      {
        StageId = locationAttachment.LocationId,
        Name = attachment.AttachmentName,
        StageAttachmentId = locationAttachment.StageAttachmentId,
        CreatedOn = ts_DateTime.Min(attachment.CreateAt, locationAttachment.CreateAt),
        LastModifiedOn = ts_DateTime.Max(attachment.LastModified, locationAttachment.LastModified),
        FileLength = attachment.FileLength,
        Note = locationAttachment.Note,
        Sort = locationAttachment.Sort,
        OriginalFileName = attachment.OriginalFileName
      };
    }

    /// <summary>
    /// WCF calls this public static Configure(ServiceConfiguration) method by convention to apply
    /// the shared HTTP binding and behavior settings to the IStageAttachmentService endpoint.
    /// </summary>
    public static void Configure(ServiceConfiguration config)
    {
	    Configuration.ConfigureServiceForHttp<IStageAttachmentService>(config, Jalbeno.WCF.Common.Properties.Settings.Default);
    }
  }
}
