/*
 * Contract-type row with a category, and a collection that calls Load when constructed, so it is
 * filled on return.
 */
using Jalbeno.DataClasses.Connection;

namespace Jalbeno.DataClasses.Perso
{
    public partial class ts_DataContractType : ts_DataClass
    {
        /// <summary>
        /// Fixed values 0 to 2 keep each category's number even if the members are reordered.
        /// </summary>
        public enum ts_ContractTypesCategory
        {
            Permanent = 0,
            Temporary = 1,
            Guest = 2
        }

        public int ContractTypeId { get; set; }
        public string Name { get; set; }
        public ts_ContractTypesCategory ContractTypesCategory { get; set; }
    }

    public partial class ts_DataContractType_C : ts_DataCollection<ts_DataContractType>
    {
        public ts_DataContractType_C(TsDBA connection) : base(connection)
        {
            Load();
        }
    }
}
