using System;
using System.Collections.Generic;
using System.Linq;
using Jalbeno.DataClasses.Connection;
using Jalbeno.DataClasses.Security;

namespace Jalbeno.DataClasses.Global
{
    /// <summary>
    /// The process-wide database connection, security context and data access.
    /// </summary>
    public static class ts_evt
    {
        public static TsDBA aktConnection { get; set; }

        public static ts_Security Security { get; set; }

        public static ts_DataCache DataCache { get; } = new ts_DataCache();

        public static ts_BasicCache BasicCache { get; } = new ts_BasicCache();
    }

    /// <summary>
    /// Loads data objects by primary key from the current connection. TData's table is read each time.
    /// </summary>
    public class ts_DataCache
    {
        public TData GetDataNew<TCollection, TData>() where TData : ts_DataClass, new()
        {
            return new TData { Connection = ts_evt.aktConnection, IsNew = true };
        }

        public TData GetDataByPrimaryKey<TCollection, TData>(int key) where TData : ts_DataClass, new()
        {
            return GetDataByPrimaryKeyOrDefault<TCollection, TData>(key)
                   ?? throw new KeyNotFoundException($"{typeof(TData).Name} {key} does not exist.");
        }

        public TData GetDataByPrimaryKeyOrDefault<TCollection, TData>(int? key) where TData : ts_DataClass, new()
        {
            return key.HasValue ? GetDataByPrimaryKeysOrDefault<TCollection, TData>(new[] { key.Value }).FirstOrDefault() : null;
        }

        /// <summary>
        /// The objects of the keys that exist; keys without a row are left out.
        /// </summary>
        public IEnumerable<TData> GetDataByPrimaryKeys<TCollection, TData>(IEnumerable<int> keys) where TData : ts_DataClass, new()
        {
            return GetDataByPrimaryKeysOrDefault<TCollection, TData>(keys);
        }

        /// <summary>
        /// The objects of the keys that exist; keys without a row are left out.
        /// </summary>
        public IEnumerable<TData> GetDataByPrimaryKeysOrDefault<TCollection, TData>(IEnumerable<int> keys) where TData : ts_DataClass, new()
        {
            return DataMapping.Load<TData>(ts_evt.aktConnection, DataMapping.For(typeof(TData)).KeyColumn + " = ANY(@p0)", keys.ToArray());
        }

        /// <summary>
        /// All objects of the table.
        /// </summary>
        public IEnumerable<TData> GetMasterDataList<TCollection, TData>() where TData : ts_DataClass, new()
        {
            return DataMapping.Load<TData>(ts_evt.aktConnection, null);
        }
    }
}
