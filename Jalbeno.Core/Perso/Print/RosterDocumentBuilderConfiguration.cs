using System;
using System.Collections.Generic;
using Jalbeno.DataClasses.Perso;

namespace Jalbeno.Perso.Print
{
    /// <summary>
    /// What a printed duty roster shows: the departments, from StartDate for LengthInWeeks weeks, at most to
    /// MaxDate, the entries of a roster type (EintragArt).
    /// </summary>
    public class RosterDocumentBuilderConfiguration
    {
        public RosterDocumentBuilderConfiguration(DateTime startDate, int lengthInWeeks)
        {
            StartDate = startDate;
            LengthInWeeks = lengthInWeeks;
        }

        public DateTime StartDate { get; }
        public int LengthInWeeks { get; }
        public List<ts_DataDepartment> Departments { get; set; }
        public ts_DataRosterType EintragArt { get; set; }
        public DateTime? MaxDate { get; set; }

        /// <summary>
        /// True: the department's header stands before each week, not only before the first.
        /// </summary>
        public bool PrintFullHeaderOnEachPage { get; set; }

        /// <summary>
        /// The layout; null for the department's (the text print has one layout).
        /// </summary>
        public ts_DataDutyRosterPrintLayout Layout { get; set; }

        /// <summary>
        /// Departments printed one after the other or as one (the text print prints them one after the other).
        /// </summary>
        public bool PrintMultipleDepartmentsAsOne { get; set; }

        /// <summary>
        /// Null: all contracts (the text print shows all).
        /// </summary>
        public bool? ShowOnlyTeamLeader { get; set; }
    }
}
