/*
 * Maps data classes to database tables by reflection and reads, inserts, updates and deletes their
 * rows. For returns one cached mapping per type, built from the type's base chain and properties.
 * Load runs a SELECT and fills new instances through Read, while Save and Delete write a single
 * item by its key. Column names are the lower-case property names, so Read relies on the database
 * returning lower-case field names.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Jalbeno.DataClasses.Connection;

namespace Jalbeno.DataClasses
{
    /// <summary>
    /// Marks the primary key of a data class when it is not named after the class (ts_DataAZTypen: ShiftTypeId).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute
    {
    }

    /// <summary>
    /// Keeps a settable property of a simple type out of the table.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NotMappedAttribute : Attribute
    {
    }

    /// <summary>
    /// Maps a data class to its table: the table is named after the class that derives directly from
    /// ts_DataClass (lower case), each public settable property of a simple type is a column of the same name
    /// (lower case), and the primary key is an int that the database numbers.
    /// </summary>
    public sealed class DataMapping
    {
        /// <summary>
        /// Shared across threads; GetOrAdd may build a mapping twice under contention but stores
        /// only one.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, DataMapping> Mappings = new ConcurrentDictionary<Type, DataMapping>();

        private DataMapping(Type type)
        {
            var root = type;
            // Walks up to the class directly below ts_DataClass, so subclasses share their
            // parent's table; a type not derived from ts_DataClass runs past object and throws
            // NullReferenceException.
            while (root.BaseType != typeof(ts_DataClass))
            {
                root = root.BaseType;
            }

            Table = "\"" + root.Name.ToLowerInvariant() + "\"";
            // ToDictionary throws ArgumentException if two mapped properties differ only in letter
            // case.
            Columns = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetSetMethod() != null && IsSimple(p.PropertyType)
                            && !p.IsDefined(typeof(NotMappedAttribute), true))
                .ToDictionary(p => p.Name.ToLowerInvariant(), p => p);
            // ts_DataActivity gives Activityid, which matches ActivityId because the comparison
            // ignores case.
            var keyName = root.Name.Replace("ts_Data", "") + "id";
            // A PrimaryKey attribute takes precedence over the name rule, and the key must itself
            // be a mapped column; a failure here propagates out of For and nothing is cached.
            Key = Columns.Values.FirstOrDefault(p => p.IsDefined(typeof(PrimaryKeyAttribute), true))
                  ?? Columns.Values.FirstOrDefault(p => string.Equals(p.Name, keyName, StringComparison.OrdinalIgnoreCase))
                  ?? throw new InvalidOperationException($"{type.Name} has no primary key.");
            KeyColumn = Quote(Key.Name);
        }

        public string Table { get; }
        public PropertyInfo Key { get; }
        public string KeyColumn { get; }
        private Dictionary<string, PropertyInfo> Columns { get; }

        public static DataMapping For(Type type) => Mappings.GetOrAdd(type, t => new DataMapping(t));

        /// <summary>
        /// The rows of T's table that match the condition (all rows without one), in key order.
        /// </summary>
        public static List<T> Load<T>(TsDBA connection, string where, params object[] args) where T : ts_DataClass, new()
        {
            var mapping = For(typeof(T));
            var items = new List<T>();
            // Without a condition all rows are read; args fill @p0, @p1 and so on in the
            // condition.
            connection.Query($"SELECT * FROM {mapping.Table}" + (where == null ? "" : " WHERE " + where) + $" ORDER BY {mapping.KeyColumn}",
                record =>
                {
                    var item = (T)new T().CreateFromRecord(record);
                    // Uses the runtime type, so a subclass returned by CreateFromRecord gets its
                    // extra columns, while the table queried stays that of T.
                    For(item.GetType()).Read(item, record);
                    item.Connection = connection;
                    items.Add(item);
                }, args);
            return items;
        }

        public void Read(ts_DataClass item, IDataRecord record)
        {
            for (var i = 0; i < record.FieldCount; i++)
            {
                // The lookup is case-sensitive against the lower-case names, and fields without a
                // matching property are ignored.
                if (Columns.TryGetValue(record.GetName(i), out var property))
                {
                    property.SetValue(item, ToProperty(record.GetValue(i), property.PropertyType));
                }
            }
        }

        public void Save(ts_DataClass item, TsDBA connection)
        {
            // For a new item the key column is left out while it is 0, so the database numbers it,
            // and a nonzero key is inserted as given; an update also includes the key in SET with
            // its own value.
            var columns = Columns.Values.Where(p => p != Key || !item.IsNew || (int)Key.GetValue(item) != 0).ToList();
            var values = columns.Select(p => p.GetValue(item)).ToArray();
            if (item.IsNew)
            {
                var names = string.Join(", ", columns.Select(p => Quote(p.Name)));
                var parameters = string.Join(", ", columns.Select((p, i) => "@p" + i));
                // RETURNING hands back the key the database assigned or kept, which is then
                // written into the item.
                var key = connection.ExecuteScalar($"INSERT INTO {Table} ({names}) VALUES ({parameters}) RETURNING {KeyColumn}", values);
                Key.SetValue(item, Convert.ToInt32(key));
            }
            else
            {
                var assignments = string.Join(", ", columns.Select((p, i) => $"{Quote(p.Name)} = @p{i}"));
                // The key is the last parameter: with three columns the SET uses @p0 to @p2 and
                // the WHERE uses @p3.
                connection.Execute($"UPDATE {Table} SET {assignments} WHERE {KeyColumn} = @p{columns.Count}",
                    values.Concat(new object[] { Key.GetValue(item) }).ToArray());
            }
        }

        public void Delete(ts_DataClass item, TsDBA connection)
        {
            connection.Execute($"DELETE FROM {Table} WHERE {KeyColumn} = @p0", Key.GetValue(item));
        }

        private static string Quote(string name) => "\"" + name.ToLowerInvariant() + "\"";

        private static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(DateTime) || type == typeof(decimal)
                   || type == typeof(TimeSpan) || type == typeof(Guid) || type == typeof(byte[]);
        }

        private static object ToProperty(object value, Type type)
        {
            if (value is DBNull)
            {
                return null;
            }

            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum)
            {
                return Enum.ToObject(type, value);
            }

            // A long read into an int property goes through Convert.ChangeType, which throws
            // OverflowException when the value is out of range; byte[] and Guid are not
            // IConvertible and pass through unchanged.
            return value is IConvertible && type != value.GetType() && !type.IsArray ? Convert.ChangeType(value, type) : value;
        }
    }
}
