// Replacement for the Dapper.SimpleCRUD package, which no registry serves here: the extension methods
// TELVILIO.Addon calls on IDbConnection, writing SQL Server statements and running them with the served Dapper.
// Table: [Table] name or the class name. Key: the property with a [Key] attribute of any namespace
// (SimpleCRUD's, Dapper.Contrib's, DataAnnotations', the add-on's own [key]), else one named Id or {Class}Id;
// an int/long key is an identity (left out of INSERT, read back with SCOPE_IDENTITY()), any other key is inserted.
// Columns: public read/write properties of simple type (primitives, enums, string, decimal, DateTime,
// DateTimeOffset, TimeSpan, Guid, byte[], and nullables of these) not marked [NotMapped]; INSERT/UPDATE also
// leave out [Computed], [ReadOnly(true)], [Editable(false)] and [IgnoreInsert]/[IgnoreUpdate].
// Conditions strings are written by the callers with their "where"; pageNumber is 1-based.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Dapper
{
    public static class SimpleCRUD
    {
        /// <summary>
        /// Only SQLServer is offered here, while the library's Dialect also lists PostgreSQL,
        /// SQLite and MySQL.
        /// </summary>
        public enum Dialect
        {
            SQLServer
        }

        /// <summary>
        /// SetDialect stores the value, but nothing reads it. Every statement is written in SQL
        /// Server form (bracketed names, SCOPE_IDENTITY, OFFSET/FETCH), whereas the library changes
        /// its SQL to match the chosen dialect.
        /// </summary>
        private static Dialect dialect = Dialect.SQLServer;

        private static readonly ConcurrentDictionary<Type, Entity> entities = new ConcurrentDictionary<Type, Entity>();

        public static void SetDialect(Dialect value)
        {
            dialect = value;
        }

        public static T Get<T>(this IDbConnection connection, object id)
        {
            var e = Map(typeof(T));
            return connection.QueryFirstOrDefault<T>(e.Select + e.WhereKey(), e.KeyParameter(id));
        }

        public static Task<T> GetAsync<T>(this IDbConnection connection, object id)
        {
            var e = Map(typeof(T));
            return connection.QueryFirstOrDefaultAsync<T>(e.Select + e.WhereKey(), e.KeyParameter(id));
        }

        public static IEnumerable<T> GetList<T>(this IDbConnection connection)
        {
            return connection.Query<T>(Map(typeof(T)).Select);
        }

        public static IEnumerable<T> GetList<T>(this IDbConnection connection, object whereConditions)
        {
            var e = Map(typeof(T));
            return connection.Query<T>(e.Select + Where(e, whereConditions, false), whereConditions);
        }

        public static IEnumerable<T> GetList<T>(this IDbConnection connection, string conditions, object parameters = null)
        {
            return connection.Query<T>(Map(typeof(T)).Select + " " + conditions, parameters);
        }

        public static Task<IEnumerable<T>> GetListAsync<T>(this IDbConnection connection)
        {
            return connection.QueryAsync<T>(Map(typeof(T)).Select);
        }

        public static Task<IEnumerable<T>> GetListAsync<T>(this IDbConnection connection, object whereConditions)
        {
            var e = Map(typeof(T));
            return connection.QueryAsync<T>(e.Select + Where(e, whereConditions, false), whereConditions);
        }

        public static Task<IEnumerable<T>> GetListAsync<T>(this IDbConnection connection, string conditions, object parameters = null)
        {
            return connection.QueryAsync<T>(Map(typeof(T)).Select + " " + conditions, parameters);
        }

        public static Task<IEnumerable<T>> GetListPagedAsync<T>(this IDbConnection connection, int pageNumber, int rowsPerPage, string conditions, string orderBy, object parameters = null)
        {
            var e = Map(typeof(T));
            if (string.IsNullOrWhiteSpace(orderBy))
            {
                orderBy = "[" + e.KeyProperty().Name + "]";
            }
            int offset = pageNumber > 0 ? (pageNumber - 1) * rowsPerPage : 0;
            string sql = $"{e.Select} {conditions} ORDER BY {orderBy} OFFSET {offset} ROWS FETCH NEXT {rowsPerPage} ROWS ONLY";
            return connection.QueryAsync<T>(sql, parameters);
        }

        public static int RecordCount<T>(this IDbConnection connection, string conditions = "", object parameters = null)
        {
            return connection.ExecuteScalar<int>($"SELECT COUNT(1) FROM {Map(typeof(T)).Table} {conditions}", parameters);
        }

        /// <summary>Counts the rows whose columns equal the values set (not left at their default) in whereConditions.</summary>
        public static Task<int> RecordCountAsync<T>(this IDbConnection connection, T whereConditions)
        {
            var e = Map(typeof(T));
            return connection.ExecuteScalarAsync<int>($"SELECT COUNT(1) FROM {e.Table}" + Where(e, whereConditions, true), whereConditions);
        }

        /// <summary>Inserts the entity; returns the new identity (also set on the entity's key) or, for a key that is not an identity, its int value.</summary>
        public static async Task<int?> InsertAsync<TEntity>(this IDbConnection connection, TEntity entityToInsert, IDbTransaction transaction = null)
        {
            var e = Map(typeof(TEntity));
            string sql = $"INSERT INTO {e.Table} ({Columns(e.Inserted, "[", "]")}) VALUES ({Columns(e.Inserted, "@", "")})";
            // A Guid key is inserted as the entity holds it, even when empty. The library fills an
            // empty Guid key with a new sequential Guid before inserting.
            if (!e.Identity)
            {
                await connection.ExecuteAsync(sql, entityToInsert, transaction);
                return e.Key?.GetValue(entityToInsert) as int?;
            }
            long? id = await connection.ExecuteScalarAsync<long?>(sql + "; SELECT CAST(SCOPE_IDENTITY() AS BIGINT) AS [id]", entityToInsert, transaction);
            if (id.HasValue)
            {
                var type = Nullable.GetUnderlyingType(e.Key.PropertyType) ?? e.Key.PropertyType;
                e.Key.SetValue(entityToInsert, Convert.ChangeType(id.Value, type));
            }
            return (int?)id;
        }

        public static Task<int> UpdateAsync<TEntity>(this IDbConnection connection, TEntity entityToUpdate)
        {
            var e = Map(typeof(TEntity));
            string sql = $"UPDATE {e.Table} SET {string.Join(", ", e.Updated.Select(p => $"[{p.Name}] = @{p.Name}"))}{e.WhereKey()}";
            return connection.ExecuteAsync(sql, entityToUpdate);
        }

        public static Task<int> DeleteAsync<T>(this IDbConnection connection, T entityToDelete)
        {
            var e = Map(typeof(T));
            return connection.ExecuteAsync($"DELETE FROM {e.Table}{e.WhereKey()}", entityToDelete);
        }

        public static Task<int> DeleteAsync<T>(this IDbConnection connection, object id)
        {
            var e = Map(typeof(T));
            return connection.ExecuteAsync($"DELETE FROM {e.Table}{e.WhereKey()}", e.KeyParameter(id));
        }

        public static Task<int> DeleteListAsync<T>(this IDbConnection connection, string conditions, object parameters = null)
        {
            return connection.ExecuteAsync($"DELETE FROM {Map(typeof(T)).Table} {conditions}", parameters);
        }

        private static string Columns(IEnumerable<PropertyInfo> properties, string before, string after)
        {
            return string.Join(", ", properties.Select(p => before + p.Name + after));
        }

        // " WHERE [A] = @A AND [B] IS NULL" from the properties of whereConditions: every one of an anonymous
        // object, or (setOnly) the columns of an entity that hold other than their type's default value.
        private static string Where(Entity e, object whereConditions, bool setOnly)
        {
            var parts = new List<string>();
            var properties = setOnly ? e.Columns : whereConditions.GetType().GetProperties().Where(p => IsSimple(p.PropertyType)).ToList();
            foreach (var p in properties)
            {
                object value = p.GetValue(whereConditions);
                if (setOnly && (value == null || (p.PropertyType.IsValueType && value.Equals(Activator.CreateInstance(p.PropertyType)))))
                {
                    continue;
                }
                parts.Add(value == null ? $"[{p.Name}] IS NULL" : $"[{p.Name}] = @{p.Name}");
            }
            return parts.Count == 0 ? string.Empty : " WHERE " + string.Join(" AND ", parts);
        }

        private static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
                || type == typeof(DateTimeOffset) || type == typeof(TimeSpan) || type == typeof(Guid) || type == typeof(byte[]);
        }

        private static Attribute Find(MemberInfo member, string name)
        {
            return Attribute.GetCustomAttributes(member, true).FirstOrDefault(a => a.GetType().Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        private static bool? Flag(Attribute attribute, string property)
        {
            return attribute?.GetType().GetProperty(property)?.GetValue(attribute) as bool?;
        }

        private static bool Writable(PropertyInfo p, string ignoreAttribute)
        {
            return Find(p, ignoreAttribute) == null && Find(p, "ComputedAttribute") == null
                && Flag(Find(p, "ReadOnlyAttribute"), "IsReadOnly") != true && Flag(Find(p, "EditableAttribute"), "AllowEdit") != false;
        }

        private static Entity Map(Type type)
        {
            return entities.GetOrAdd(type, t =>
            {
                var table = Find(t, "TableAttribute");
                string name = table?.GetType().GetProperty("Name")?.GetValue(table) as string ?? t.Name;
                var e = new Entity { Table = name.Contains("[") || name.Contains(".") ? name : "[" + name + "]" };
                // Columns are always named after their property. A [Column] name, which the
                // library uses for the column name, is ignored here.
                e.Columns = t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && IsSimple(p.PropertyType) && Find(p, "NotMappedAttribute") == null)
                    .GroupBy(p => p.Name).Select(g => g.First()).ToList();
                e.Key = e.Columns.FirstOrDefault(p => Find(p, "KeyAttribute") != null)
                    ?? e.Columns.FirstOrDefault(p => p.Name.Equals("Id", StringComparison.OrdinalIgnoreCase))
                    ?? e.Columns.FirstOrDefault(p => p.Name.Equals(t.Name + "Id", StringComparison.OrdinalIgnoreCase));
                var keyType = e.Key == null ? null : Nullable.GetUnderlyingType(e.Key.PropertyType) ?? e.Key.PropertyType;
                e.Identity = keyType == typeof(int) || keyType == typeof(long);
                e.Inserted = e.Columns.Where(p => !(e.Identity && p == e.Key) && Writable(p, "IgnoreInsertAttribute")).ToList();
                e.Updated = e.Columns.Where(p => p != e.Key && Writable(p, "IgnoreUpdateAttribute")).ToList();
                e.Select = $"SELECT {Columns(e.Columns, "[", "]")} FROM {e.Table}";
                return e;
            });
        }

        private sealed class Entity
        {
            public string Table;
            public string Select;
            public PropertyInfo Key;
            public bool Identity;
            public List<PropertyInfo> Columns;
            public List<PropertyInfo> Inserted;
            public List<PropertyInfo> Updated;

            public PropertyInfo KeyProperty()
            {
                return Key ?? throw new ArgumentException("Entity must have at least one [Key] property");
            }

            public string WhereKey()
            {
                return $" WHERE [{KeyProperty().Name}] = @{Key.Name}";
            }

            public DynamicParameters KeyParameter(object id)
            {
                var parameters = new DynamicParameters();
                parameters.Add("@" + KeyProperty().Name, id);
                return parameters;
            }
        }
    }
}
