using System.Linq;
using Jalbeno.DataClasses.Connection;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Perso;
using Jalbeno.DataClasses.Personal;
using Jalbeno.DataClasses.Security;

namespace Jalbeno.DataClasses.Dispo
{
    /// <summary>
    /// A person cast in a role of an activity, under a contract. A cover stands in for someone; a cancelled cast
    /// may still count CreditableValue shifts.
    /// </summary>
    public partial class ts_DataCast : ts_DataClass
    {
        public int CastId { get; set; }
        public int ActivityId { get; set; }
        public int RoleId { get; set; }
        public int PersonId { get; set; }
        public int? ContractId { get; set; }
        public int CastStatusId { get; set; }
        public bool IsCanceled { get; set; }
        public bool IsCover { get; set; }
        public double? CreditableValue { get; set; }

        /// <summary>
        /// The user who last saved the cast.
        /// </summary>
        public int? ChangedByUserId { get; set; }

        public ts_DataActivity Activity => ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataActivity_C, ts_DataActivity>(ActivityId);

        public ts_DataRole Role => ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataRole_C, ts_DataRole>(RoleId);

        public ts_DataPerson Person
        {
            get => ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataPerson_C, ts_DataPerson>(PersonId);
            set => PersonId = value.PersonId;
        }

        public ts_DataCastStatus CastStatus
        {
            get => ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataCastStatus_C, ts_DataCastStatus>(CastStatusId);
            set => CastStatusId = value.CastStatusId;
        }

        public ts_DataContract Contract
        {
            set => ContractId = value?.ContractId;
        }

        public ts_DataUser UserContext
        {
            set => ChangedByUserId = value?.UserID;
        }
    }

    /// <summary>
    /// Which casts of an activity to load: of a person or of the persons with the ids in PersonIds (comma
    /// separated), or of all; cancelled casts and covers only when asked for.
    /// </summary>
    public class CastFilter
    {
        public CastFilter(ts_DataActivity activity)
        {
            Activity = activity;
        }

        public ts_DataActivity Activity { get; }
        public ts_DataPerson Person { get; set; }
        public string PersonIds { get; set; }
        public bool WithCanceledCast { get; set; }
        public bool WithCover { get; set; }
    }

    public partial class ts_DataCast_C : ts_DataCollection<ts_DataCast>
    {
        public ts_DataCast_C(TsDBA connection, int castId) : base(connection)
        {
            LoadByKey(castId);
        }

        public ts_DataCast_C(TsDBA connection, CastFilter filter) : base(connection)
        {
            var personIds = filter.Person != null
                ? new[] { filter.Person.PersonId }
                : filter.PersonIds?.Split(',').Select(int.Parse).ToArray();
            Load("activityid = @p0 AND (@p1::int[] IS NULL OR personid = ANY(@p1)) AND (@p2 OR NOT iscanceled) AND (@p3 OR NOT iscover)",
                filter.Activity.ActivityId, personIds, filter.WithCanceledCast, filter.WithCover);
        }

        /// <summary>
        /// Adds a new, unsaved cast in the role of the activity.
        /// </summary>
        public ts_DataCast GetNew(ts_DataActivity data, ts_DataRole role)
        {
            var cast = GetNew();
            cast.ActivityId = data.ActivityId;
            cast.RoleId = role.RoleId;
            return cast;
        }
    }
}
