using System.Collections.Generic;
using System.Linq;
using Jalbeno.DataClasses.Connection;

namespace Jalbeno.DataClasses
{
    /// <summary>
    /// Base of the *_C collections: a list of data objects that the subclass's constructor loads.
    /// </summary>
    public abstract class ts_DataCollection<T> : List<T> where T : ts_DataClass, new()
    {
        protected ts_DataCollection(TsDBA connection)
        {
            Connection = connection;
        }

        public TsDBA Connection { get; }

        /// <summary>
        /// The loaded objects by primary key.
        /// </summary>
        public Dictionary<int, T> PrimaryKeyDataDictionary => this.ToDictionary(d => d.PrimaryKeyValue);

        /// <summary>
        /// Adds a new, unsaved object to the collection.
        /// </summary>
        public T GetNew()
        {
            var item = new T { Connection = Connection, IsNew = true };
            Add(item);
            return item;
        }

        /// <summary>
        /// Adds the rows that match the condition (all rows without one); values are passed as @p0, @p1, ...
        /// </summary>
        protected void Load(string where = null, params object[] args)
        {
            AddRange(DataMapping.Load<T>(Connection, where, args));
        }

        protected void LoadByKey(int key)
        {
            Load(DataMapping.For(typeof(T)).KeyColumn + " = @p0", key);
        }

        protected void LoadByKeys(IEnumerable<int> keys)
        {
            Load(DataMapping.For(typeof(T)).KeyColumn + " = ANY(@p0)", keys.ToArray());
        }
    }
}
