/*
 * Contract-document attachment rows, which tie an attachment to a contract confirmation, and the
 * confirmation row, which finds its contract in ts_evt.DataCache by ContractId. Attachments load
 * for one confirmation or, in one query, for many; ts_DataContractConfirmation_C loads a single
 * confirmation by key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalbeno.DataClasses.Connection;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Perso;
using Jalbeno.DataClasses.Personal;
using Jalbeno.DataClasses.Security;

namespace Jalbeno.DataClasses
{
    /// <summary>
    /// Ties an attachment to a contract confirmation.
    /// </summary>
    public partial class ts_DataContractDocumentAttachment : ts_DataClass, ts_IDataChangeTimes
    {
        public int ContractDocumentAttachmentId { get; set; }
        public int ContractConfirmationId { get; set; }
        public int AttachmentId { get; set; }
        public string Note { get; set; }
        public DateTime CreateAt { get; set; }
        public DateTime LastModified { get; set; }
    }

    public partial class ts_DataContractDocumentAttachment_C : ts_DataCollection<ts_DataContractDocumentAttachment>
    {
        public ts_DataContractDocumentAttachment_C(TsDBA connection, ts_DataContractConfirmation contractConfirmation) : base(connection)
        {
            // contractConfirmation must not be null, since its id is read to bind @p0.
            Load("contractconfirmationid = @p0", contractConfirmation.ContractConfirmationId);
        }

        public ts_DataContractDocumentAttachment_C(TsDBA connection, IEnumerable<ts_DataContractConfirmation> contractConfirmations) : base(connection)
        {
            // The ids are sent as one array for ANY(@p0); a repeated id, as in 3, 3, 8, still
            // returns each matching row once, since a row either meets the filter or not.
            Load("contractconfirmationid = ANY(@p0)", contractConfirmations.Select(c => c.ContractConfirmationId).ToArray());
        }
    }
}

namespace Jalbeno.DataClasses.Personal
{
    /// <summary>
    /// The confirmation document of a contract.
    /// </summary>
    public partial class ts_DataContractConfirmation : ts_DataClass
    {
        public int ContractConfirmationId { get; set; }
        public int ContractId { get; set; }

        /// <summary>
        /// Read from the cache anew on every access, keyed by ContractId.
        /// </summary>
        public ts_DataContract Contract => ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataContract_C, ts_DataContract>(ContractId);
    }

    public partial class ts_DataContractConfirmation_C : ts_DataCollection<ts_DataContractConfirmation>
    {
        /// <summary>
        /// Loads just the confirmation with this key.
        /// </summary>
        public ts_DataContractConfirmation_C(TsDBA connection, int contractConfirmationId) : base(connection)
        {
            LoadByKey(contractConfirmationId);
        }
    }
}
