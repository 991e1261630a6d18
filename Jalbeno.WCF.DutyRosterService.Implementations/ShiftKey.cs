/*
 * Parses a quoted text key into either a date for a new shift or a roster id with an optional
 * shift index, and flags empty or malformed keys as invalid.
 */
using System;

namespace Jalbeno.WCF.DutyRosterService.Implementations
{
	internal class ShiftKey
	{
		public bool IsValid { get; } = true;

		public ShiftKey(string key)
		{
			if (string.IsNullOrEmpty(key))
			{
				IsValid = false;
				return;
			}

			key = key.Replace("\"", "").Trim();
			if (key.StartsWith("Date", true, null))
			{
				// Reads the ten characters after the four-letter prefix as the date.
				Date = DateTime.Parse(key.Substring(4, 10));
				IsNew = true;
				return;
			}

			key = key.Replace('"', ' ').Trim();

			// Drops the first two characters, then needs exactly one hyphen, e.g. "xx12-3" gives
			// roster 12, index 3.
			var parts = key.Substring(2, key.Length - 2).Split('-');

			if (parts.Length != 2)
			{
				IsValid = false;
				return;
			}

			DutyRosterId = int.Parse(parts[0]);

			// A trailing asterisk marks a new shift, so the index is left at zero.
			if (key.EndsWith("*"))
			{
				IsNew = true;
				return;
			}

			ShiftIndex = int.Parse(parts[1]);
		}

		public DateTime Date { get; }

		public int DutyRosterId { get; }

		public int ShiftIndex { get; }

		public bool IsNew { get; private set; }
	}
}
