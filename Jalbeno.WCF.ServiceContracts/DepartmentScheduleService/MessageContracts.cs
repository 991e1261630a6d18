/*
 * Wraps the schedule print call in WCF message contracts: the parameter goes in the body, and the
 * response puts the file's metadata in a SOAP header so that the stream is the body's only member,
 * which WCF needs in order to stream it.
 */
using System.IO;
using System.ServiceModel;
using Jalbeno.WCF.Common.Contracts.DataContracts;
using Jalbeno.WCF.DepartmentScheduleService.Contracts.DataContracts;

namespace Jalbeno.WCF.DepartmentScheduleService.Contracts.MessageContracts
{
    [MessageContract]
    public class PrintCastRequest
    {
        [MessageBodyMember]
        public PrintCastParameter PrintCastParameter { get; set; }
    }

    [MessageContract]
    public class PrintCastResponse
    {
        [MessageHeader]
        public CreateFileResultMetaData CreateFileResultMetaData { get; set; }

        [MessageBodyMember]
        public Stream FileByteStream { get; set; }
    }
}
