/*
 * Wraps two duty roster calls in WCF message contracts. For the print, the file's metadata travels
 * as a SOAP header so that the stream can be the only body member, as WCF streaming needs.
 */
using System.IO;
using System.ServiceModel;
using Jalbeno.WCF.Common.Contracts.DataContracts;
using Jalbeno.WCF.DutyRosterService.Contracts.DataContracts;

namespace Jalbeno.WCF.DutyRosterService.Contracts.MessageContracts
{
    [MessageContract]
    public class CreateDutyRosterPrintRequest
    {
        [MessageBodyMember]
        public CreateDutyRosterPrintParameter CreateDutyRosterPrintParameter { get; set; }
    }

    [MessageContract]
    public class CreateDutyRosterPrintResponse
    {
        [MessageHeader]
        public CreateFileResultMetaData CreateFileResultMetaData { get; set; }

        [MessageBodyMember]
        public Stream FileByteStream { get; set; }
    }

    [MessageContract]
    public class SetDutyRosterPeriodStatusRequest
    {
        [MessageBodyMember]
        public SetDutyRosterPeriodStatusParameter SetDutyRosterPeriodStatusParameter { get; set; }
    }

    /// <summary>
    /// The period status change has no stream, yet it also uses message contracts; its answer is a
    /// single flag in the body.
    /// </summary>
    [MessageContract]
    public class SetDutyRosterPeriodStatusResponse
    {
        [MessageBodyMember]
        public bool IsSuccessful { get; set; }
    }
}
