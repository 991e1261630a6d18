using System;

namespace Jalbeno.Framework.Tools
{
    /// <summary>
    /// A calendar day, without a time of day.
    /// </summary>
    public struct Date
    {
        private readonly DateTime m_day;

        public Date(DateTime dateTime)
        {
            m_day = dateTime.Date;
        }

        public DateTime ToDateTime() => m_day;

        public override string ToString() => m_day.ToString("d");
    }
}
