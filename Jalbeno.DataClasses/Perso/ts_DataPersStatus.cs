using System;

namespace Jalbeno.DataClasses.Perso
{
    /// <summary>
    /// A status of a person (e.g. holiday) from a start to an end day, optionally with times of day.
    /// </summary>
    public partial class ts_DataPersStatus : ts_DataClass
    {
        public int PersStatusId { get; set; }
        public int PersonId { get; set; }
        public DateTime StartDateDateTime { get; set; }
        public DateTime EndDateDateTime { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public string Summary { get; set; }
        public int StatusStatus { get; set; }
        public int ShiftTypeId { get; set; }
    }
}
