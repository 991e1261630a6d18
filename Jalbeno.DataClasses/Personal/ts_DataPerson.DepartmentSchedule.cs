using System.Collections.Generic;
using Jalbeno.DataClasses.Connection;
using Jalbeno.DataClasses.Global;

namespace Jalbeno.DataClasses.Personal
{
    public partial class ts_DataPerson
    {
        public string FirstName { get; set; }
        public string FirstNameCode { get; set; }
        public string KeyName { get; set; }
        public string LastName { get; set; }

        /// <summary>
        /// The person's communication entries (phone numbers, mail addresses ...).
        /// </summary>
        public List<ts_DataCommunicationEntry> ComEntries =>
            DataMapping.Load<ts_DataCommunicationEntry>(ts_evt.aktConnection, "personid = @p0", PersonId);

        public List<ts_DataPersonQualification> Qualifications =>
            DataMapping.Load<ts_DataPersonQualification>(ts_evt.aktConnection, "personid = @p0", PersonId);
    }

    public partial class ts_DataPerson_C : ts_DataCollection<ts_DataPerson>
    {
        public ts_DataPerson_C(TsDBA connection, int personId) : base(connection)
        {
            LoadByKey(personId);
        }
    }
}
