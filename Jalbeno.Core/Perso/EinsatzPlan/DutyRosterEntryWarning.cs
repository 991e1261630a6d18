namespace Jalbeno.Perso.EinsatzPlan
{
    public interface IDutyRosterEntryWarning
    {
        string Text { get; }

        /// <summary>
        /// 1 a hint, 2 a violation.
        /// </summary>
        byte Priority { get; }
    }

    /// <summary>
    /// A warning on a duty roster entry: on one of its work shifts (ShiftIndex from 0) or on the whole entry (-1).
    /// </summary>
    public class DutyRosterEntryWarning : IDutyRosterEntryWarning
    {
        public DutyRosterEntryWarning(string text, byte priority, int shiftIndex)
        {
            Text = text;
            Priority = priority;
            ShiftIndex = shiftIndex;
        }

        public string Text { get; }
        public byte Priority { get; }
        public int ShiftIndex { get; }
    }
}
