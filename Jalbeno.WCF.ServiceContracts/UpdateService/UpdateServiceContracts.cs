/*
 * Declares the update service's WCF contract, built entirely on message contracts: the client
 * reads the update version, fetches files one by one as streams, and sends the list of files it
 * expects, each marked optional or not, to learn which are present. File size travels as a header
 * beside each file's stream.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;
using Jalbeno.WCF.UpdateService.Contracts.DataContracts;
using Jalbeno.WCF.UpdateService.Contracts.MessageContracts;

namespace Jalbeno.WCF.UpdateService.Contracts.ServiceContracts
{
    /// <summary>
    /// Serves the client's update: its version and its files.
    /// </summary>
    [ServiceContract]
    public interface IUpdateService
    {
        [OperationContract]
        GetUpdateVersionResponse GetUpdateVersion();

        [OperationContract]
        GetUpdateFileResponse GetUpdateFile(GetUpdateFileRequest request);

        [OperationContract]
        VerifyUpdateFilesResponse VerifyUpdateFiles(VerifyUpdateFilesRequest request);
    }
}

namespace Jalbeno.WCF.UpdateService.Contracts.DataContracts
{
    [DataContract]
    public class UpdateFile
    {
        [DataMember]
        public string FileName { get; set; }

        /// <summary>
        /// An optional file may be missing from the update.
        /// </summary>
        [DataMember]
        public bool IsOptional { get; set; }
    }
}

namespace Jalbeno.WCF.UpdateService.Contracts.MessageContracts
{
    [MessageContract]
    public class GetUpdateVersionResponse
    {
        [MessageBodyMember]
        public string UpdateVersion { get; set; }
    }

    [MessageContract]
    public class GetUpdateFileRequest
    {
        [MessageBodyMember]
        public string FileName { get; set; }
    }

    [MessageContract]
    public class GetUpdateFileResponse
    {
        /// <summary>
        /// The size is a SOAP header because the stream must be the only body member; this lets the
        /// client know the length before it reads the stream.
        /// </summary>
        [MessageHeader]
        public long FileSizeBytes { get; set; }

        [MessageBodyMember]
        public Stream FileByteStream { get; set; }
    }

    [MessageContract]
    public class VerifyUpdateFilesRequest
    {
        [MessageBodyMember]
        public UpdateFile[] UpdateFiles { get; set; }
    }

    [MessageContract]
    public class VerifyUpdateFilesResponse
    {
        /// <summary>
        /// Order fixes the position of the body parts on the wire, Success first and VerifiedFiles
        /// second; changing it changes the message that clients expect.
        /// </summary>
        [MessageBodyMember(Order = 1)]
        public bool Success { get; set; }

        /// <summary>
        /// The requested files that are present.
        /// </summary>
        [MessageBodyMember(Order = 2)]
        public List<string> VerifiedFiles { get; set; }
    }
}
