using Jalbeno.DataClasses.Connection;

namespace Jalbeno.DataClasses.JobAgent
{
    /// <summary>
    /// A job of the job agent, which JobService schedules with the agent's scheduler while it is active.
    /// </summary>
    public class ts_DataJob : ts_DataClass
    {
        public int JobId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int JobTypeId { get; set; }

        /// <summary>
        /// The settings the job type reads, as text.
        /// </summary>
        public string JobSettings { get; set; }

        /// <summary>
        /// When the job runs, as XML text.
        /// </summary>
        public string TriggerSettings { get; set; }

        public bool IsActive { get; set; }
    }

    public class ts_DataJob_C : ts_DataCollection<ts_DataJob>
    {
        /// <summary>
        /// All jobs.
        /// </summary>
        public ts_DataJob_C(TsDBA connection) : base(connection)
        {
            Load();
        }

        /// <summary>
        /// The job of the id, if there is one.
        /// </summary>
        public ts_DataJob_C(TsDBA connection, int jobId) : base(connection)
        {
            LoadByKey(jobId);
        }
    }
}
