using System.Collections.Generic;
using System.Linq;
using Jalbeno.DataClasses.Connection;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Perso;
using Jalbeno.DataClasses.Security;

namespace Jalbeno.DataClasses.Personal
{
    public partial class ts_DataPerson : ts_DataClass
    {
        public int PersonId { get; set; }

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

        public List<ts_DataContract> Contracts => DataMapping.Load<ts_DataContract>(ts_evt.aktConnection, "personid = @p0", PersonId);

        /// <summary>
        /// The id of the owner group the person belongs to.
        /// </summary>
        public int? BesitzerGruppeId { get; set; }

        public ts_DataOwnerGroup BesitzerGruppe => ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataOwnerGroup_C, ts_DataOwnerGroup>(BesitzerGruppeId);
    }

    public partial class ts_DataPerson_C : ts_DataCollection<ts_DataPerson>
    {
        public ts_DataPerson_C(TsDBA connection, int personId) : base(connection)
        {
            LoadByKey(personId);
        }

        /// <summary>
        /// The persons the filter names; all of them, whoever the user is.
        /// </summary>
        public ts_DataPerson_C(TsDBA connection, PersonFilter filter, ts_DataUser user) : base(connection)
        {
            LoadByKeys(filter.PersonIds.Split(',').Select(int.Parse));
        }
    }

    /// <summary>
    /// Selects persons by their ids.
    /// </summary>
    public class PersonFilter
    {
        /// <param name="personIds">The ids, separated by commas (e.g. "3,7").</param>
        public PersonFilter(string personIds)
        {
            PersonIds = personIds;
        }

        public string PersonIds { get; }
    }
}
