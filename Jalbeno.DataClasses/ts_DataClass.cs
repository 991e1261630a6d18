using System;
using System.Data;
using Jalbeno.DataClasses.Connection;
using Jalbeno.DataClasses.Global;

namespace Jalbeno.DataClasses
{
    /// <summary>
    /// A row of a table (see DataMapping). Two objects are equal, also with ==, when they are of the same type
    /// and have the same primary key, even if they were loaded by separate queries.
    /// </summary>
    public abstract class ts_DataClass
    {
        /// <summary>
        /// The database the object was read from or is saved to.
        /// </summary>
        public TsDBA Connection { get; set; }

        /// <summary>
        /// True until the object is saved for the first time.
        /// </summary>
        public bool IsNew { get; internal set; }

        public int PrimaryKeyValue => (int)DataMapping.For(GetType()).Key.GetValue(this);

        /// <summary>
        /// Saves the object: inserts it when it is new, else updates its row.
        /// </summary>
        public virtual bool Save()
        {
            DataMapping.For(GetType()).Save(this, Connection ?? ts_evt.aktConnection);
            IsNew = false;
            return true;
        }

        /// <summary>
        /// Saves the object; on failure returns false with the reason in <paramref name="message"/>.
        /// </summary>
        public bool Save(ref string message)
        {
            try
            {
                return Save();
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return false;
            }
        }

        public virtual bool Delete()
        {
            DataMapping.For(GetType()).Delete(this, Connection ?? ts_evt.aktConnection);
            return true;
        }

        /// <summary>
        /// The object a row is read into. A class whose rows are of several subclasses picks the subclass here.
        /// </summary>
        protected internal virtual ts_DataClass CreateFromRecord(IDataRecord record) => this;

        public override bool Equals(object obj)
        {
            return ReferenceEquals(this, obj)
                   || obj is ts_DataClass other && other.GetType() == GetType() && !IsNew && !other.IsNew
                   && other.PrimaryKeyValue == PrimaryKeyValue;
        }

        public override int GetHashCode() => GetType().GetHashCode() ^ PrimaryKeyValue;

        public static bool operator ==(ts_DataClass left, ts_DataClass right) => left?.Equals(right) ?? ReferenceEquals(right, null);

        public static bool operator !=(ts_DataClass left, ts_DataClass right) => !(left == right);
    }
}
