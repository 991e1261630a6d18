/*
 * Communication-entry row, which ties a PersonId to a communication type and a value, the type row
 * with its medium, and a collection of types that calls Load when constructed.
 */
using Jalbeno.DataClasses.Connection;
using Jalbeno.DataClasses.Global;

namespace Jalbeno.DataClasses.Personal
{
    /// <summary>
    /// A way to reach a person: its type (medium) and its value, e.g. a mail address.
    /// </summary>
    public partial class ts_DataCommunicationEntry : ts_DataClass
    {
        public int CommunicationEntryId { get; set; }
        public int PersonId { get; set; }
        public int CommunicationTypeId { get; set; }
        public string DataValue { get; set; }

        /// <summary>
        /// Looked up on each read in ts_evt.DataCache by CommunicationTypeId, with
        /// ts_DataCommunicationType_C naming the collection to search.
        /// </summary>
        public ts_DataCommunicationType CommunicationEntryType =>
            ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataCommunicationType_C, ts_DataCommunicationType>(CommunicationTypeId);
    }

    public partial class ts_DataCommunicationType : ts_DataClass
    {
        /// <summary>
        /// Explicit numbers keep Phone at 0 and Email at 1 whatever the member order.
        /// </summary>
        public enum KomTyp
        {
            Phone = 0,
            Email = 1
        }

        public int CommunicationTypeId { get; set; }
        public string Name { get; set; }
        public KomTyp Medium { get; set; }
    }

    public partial class ts_DataCommunicationType_C : ts_DataCollection<ts_DataCommunicationType>
    {
        public ts_DataCommunicationType_C(TsDBA connection) : base(connection)
        {
            Load();
        }
    }
}
