using System;
using System.Drawing;
using Jalbeno.DataClasses.Global;
using Jalbeno.Framework.Tools;

namespace Jalbeno.DataClasses.Perso
{
    /// <summary>
    /// A shift of a duty roster entry or a cast shown in it.
    /// </summary>
    public interface IShift
    {
        /// <summary>
        /// The number of the work shift in its day, from 1; 0 for a shift that is none of them.
        /// </summary>
        int Shift { get; }

        DateTime? End { get; }
        string Note { get; }
        int WorkingMinutes { get; }
        BackAndForeColor Colors { get; }
    }

    /// <summary>
    /// The row of a work shift; colours are ARGB values, 0 for none.
    /// </summary>
    public partial class ts_DataWorkShift : ts_DataClass
    {
        public int WorkShiftId { get; set; }
        public int DutyRosterId { get; set; }
        public int Shift { get; set; }
        public DateTime? Start { get; set; }
        public DateTime? End { get; set; }
        public int WorkingMinutes { get; set; }
        public int BackColor { get; set; }
        public int ForeColor { get; set; }
        public int NoteBackColor { get; set; }
        public int NoteForeColor { get; set; }
        public int? ShiftTypeId { get; set; }
        public string Note { get; set; }
    }

    /// <summary>
    /// A work shift slot of a duty roster entry: its period, working minutes, shift type, colours and note.
    /// </summary>
    public class WorkShift : ts_DataWorkShift, IShift
    {
        public ts_DataDutyRoster DailyEntry { get; internal set; }

        /// <summary>
        /// From Start to End; null while the shift has no end.
        /// </summary>
        public Zeitraum? Period
        {
            get => Start.HasValue && End.HasValue ? new Zeitraum(Start.Value, End.Value) : (Zeitraum?)null;
            set
            {
                Start = value?.Start;
                End = value?.End;
            }
        }

        public ts_DataAZTypen ShiftType
        {
            get => ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataAZTypen_C, ts_DataAZTypen>(ShiftTypeId);
            set => ShiftTypeId = value?.ShiftTypeId;
        }

        /// <summary>
        /// The colours entered for the shift.
        /// </summary>
        public BackAndForeColor ColorsRaw
        {
            get => new BackAndForeColor(ToColor(BackColor), ToColor(ForeColor));
            set
            {
                BackColor = value.BackColor.ToArgb();
                ForeColor = value.ForeColor.ToArgb();
            }
        }

        /// <summary>
        /// The colours shown: those entered, the shift type's background where none is entered.
        /// </summary>
        public BackAndForeColor Colors => ColorsRaw.IsBackColorEmpty && ShiftType != null
            ? new BackAndForeColor(ToColor(ShiftType.BackColor), ColorsRaw.ForeColor)
            : ColorsRaw;

        public BackAndForeColor NoteColors
        {
            get => new BackAndForeColor(ToColor(NoteBackColor), ToColor(NoteForeColor));
            set
            {
                NoteBackColor = value.BackColor.ToArgb();
                NoteForeColor = value.ForeColor.ToArgb();
            }
        }

        public bool IsEmpty => Start == null && End == null && ShiftTypeId == null && WorkingMinutes == 0 && string.IsNullOrEmpty(Note);

        /// <summary>
        /// Takes the period, working minutes and colours away, and the shift type and the note (with its colours)
        /// when asked.
        /// </summary>
        public void ClearShift(bool clearShiftType, bool clearNote)
        {
            Period = null;
            WorkingMinutes = 0;
            ColorsRaw = new BackAndForeColor(Color.Empty, Color.Empty);
            if (clearShiftType)
            {
                ShiftTypeId = null;
            }

            if (clearNote)
            {
                Note = null;
                NoteColors = new BackAndForeColor(Color.Empty, Color.Empty);
            }
        }

        private static Color ToColor(int argb) => argb == 0 ? Color.Empty : Color.FromArgb(argb);
    }
}
