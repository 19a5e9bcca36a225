/*
 * Maps rows from a DbDataReader onto new instances of T by matching column names to public
 * instance property names, ignoring case, and copying each value by reflection with DBNull turned
 * into null. One method fills a single object and the others build a list; they differ in what
 * they return when there are no rows and in how they react to a cancellation token. Columns with
 * no matching writable property are skipped. Properties with no matching column keep the value the
 * parameterless constructor gave them.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Tablero_Comercial.Core
{
    public static class DataReaderExtensions
    {
        /// <summary>
        /// Maps to entity.
        /// </summary>
        /// <typeparam name="T">The type of the t.</typeparam>
        /// <param name="dr">The dr.</param>
        /// <returns></returns>

        public static T MapToEntity<T>(this DbDataReader dr) where T : new()
        {
            Type typeEntity = typeof(T);
            Dictionary<string, System.Reflection.PropertyInfo> columns = new Dictionary<string, System.Reflection.PropertyInfo>();
            // Keys are upper-cased property names, so a column named IdUnidad matches a property
            // IDUNIDAD. Two properties that differ only in case make ToDictionary throw
            // ArgumentException.
            columns = typeEntity.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).ToDictionary(p => p.Name.ToUpper());
            T entity = new T();
            bool hasRows = false;
            // The same entity is reused for every row, so later rows overwrite earlier ones: rows
            // with NAME "a" then "b" leave NAME = "b".
            while (dr.Read())
            {
                hasRows = true;
                for (int fieldIndex = 0; fieldIndex < dr.FieldCount; fieldIndex++)
                {
                    if (columns.ContainsKey(dr.GetName(fieldIndex).ToUpper()))
                    {
                        // The column name is upper-cased again for the lookup, so matching follows
                        // the current culture's upper-casing rules.
                        var prop = columns[dr.GetName(fieldIndex).ToUpper()];
                        if (prop != null && prop.CanWrite)
                        {
                            // SetValue does no conversion, so the column's runtime type must match
                            // the property type or it throws ArgumentException. DBNull is passed
                            // as null.
                            prop.SetValue(
                                entity,
                                (dr.GetValue(fieldIndex) == DBNull.Value) ? null : dr.GetValue(fieldIndex),
                                null);
                        }
                    }
                }
            }

            // With zero rows the caller gets default(T), which is null for reference types, rather
            // than the empty instance built above.
            if (!hasRows)
                return default(T);

            return entity;
        }

        public static List<T> MapToList<T>(this DbDataReader dr) where T : new()
        {
            // HasRows is checked before any read. A null reader or an empty result returns null
            // rather than an empty list, so callers must test for null.
            if (dr != null && dr.HasRows)
            {
                Type typeEntity = typeof(T);
                List<T> lst = new List<T>();
                Dictionary<string, System.Reflection.PropertyInfo> columns = new Dictionary<string, System.Reflection.PropertyInfo>();
                columns = typeEntity.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).ToDictionary(p => p.Name.ToUpper());

                while (dr.Read())
                {
                    // Unlike MapToEntity, each row gets a fresh instance and becomes its own list
                    // item.
                    T entity = new T();
                    for (int fieldIndex = 0; fieldIndex < dr.FieldCount; fieldIndex++)
                    {
                        if (columns.ContainsKey(dr.GetName(fieldIndex).ToUpper()))
                        {
                            var prop = columns[dr.GetName(fieldIndex).ToUpper()];
                            if (prop != null && prop.CanWrite)
                            {
                                prop.SetValue(
                                    entity,
                                    (dr.GetValue(fieldIndex) == DBNull.Value) ? null : dr.GetValue(fieldIndex),
                                    null);
                            }
                        }

                    }
                    lst.Add(entity);
                }
                return lst;
            }
            return null!;
        }

        /// <summary>
        /// REGRESA UNA COLECCIÓN TIPO I_ENUMERABLE CON LOS FILLS QUE VA MAPEANDO EN CADA ITERACIÓN
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dr"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static IEnumerable<T> MapToEnumerable<T>(this DbDataReader dr, CancellationToken cancellationToken = default!) where T : new()
        {
            // The list is built in full before returning, so the reader can be closed as soon as
            // this call ends. An empty or null reader yields an empty list rather than null.
            List<T> lst = new List<T>();

            if (dr != null && dr.HasRows)
            {
                Type typeEntity = typeof(T);
                Dictionary<string, System.Reflection.PropertyInfo> columns = new Dictionary<string, System.Reflection.PropertyInfo>();
                columns = typeEntity.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).ToDictionary(p => p.Name.ToUpper());

                while (dr.Read())
                {
                    T entity = new T();

                    for (int fieldIndex = 0; fieldIndex < dr.FieldCount; fieldIndex++)
                    {
                        if (columns.ContainsKey(dr.GetName(fieldIndex).ToUpper()))
                        {
                            var prop = columns[dr.GetName(fieldIndex).ToUpper()];
                            if (prop != null && prop.CanWrite)
                            {
                                prop.SetValue(
                                    entity,
                                    (dr.GetValue(fieldIndex) == DBNull.Value) ? null : dr.GetValue(fieldIndex),
                                    null);
                            }
                        }
                    }

                    lst.Add(entity);

                    // A token equal to default, such as CancellationToken.None, skips the check.
                    // Cancellation is tested after the row is added, so a token cancelled before
                    // the first read still returns one item.
                    if (cancellationToken != default)
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            break;
                        }
                    }
                }
            }

            return lst;
        }

        /// <summary>
        /// REGRESA UNA COLECCIÓN TIPO LIST CON LOS DATOS MAPEADOS UNA VEZ QUE FINALICE LA ITERACIÓN, NO MAPEA OBJETOS EN CADA ITERACIÓN, CONSIDERAR COMO ALTERNATIVA
        /// A USAR CUANDO TENGAMOS DE UN SET DE OBJETOS MEDIANAMENTE PEQUEÑO QUE SE NOS PERMITA UTILIZAR UNA AGRUPACIÓN AL FINAL DEL MAPEO DEL OBJETO
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dr"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static List<T> MapToListForEnumerable<T>(this DbDataReader dr, CancellationToken cancellationToken = default!) where T : new()
        {
            List<T> lst = new List<T>();
            if (dr != null && dr.HasRows)
            {
                Type typeEntity = typeof(T);
                Dictionary<string, System.Reflection.PropertyInfo> columns = new Dictionary<string, System.Reflection.PropertyInfo>();
                columns = typeEntity.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).ToDictionary(p => p.Name.ToUpper());

                while (dr.Read())
                {
                    // Checked before mapping, so the row just read when cancellation is seen is
                    // dropped. A token cancelled before the first read returns an empty list,
                    // where MapToEnumerable would return one item.
                    if (cancellationToken != default)
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            break;
                        }
                    }

                    T entity = new T();
                    for (int fieldIndex = 0; fieldIndex < dr.FieldCount; fieldIndex++)
                    {
                        if (columns.ContainsKey(dr.GetName(fieldIndex).ToUpper()))
                        {
                            var prop = columns[dr.GetName(fieldIndex).ToUpper()];
                            if (prop != null && prop.CanWrite)
                            {
                                prop.SetValue(
                                    entity,
                                    (dr.GetValue(fieldIndex) == DBNull.Value) ? null : dr.GetValue(fieldIndex),
                                    null);
                            }
                        }
                    }
                    lst.Add(entity);
                }
            }

            return lst;
        }

        /// <summary>
        /// This overload is chosen over the synchronous MapToList only when a token is passed. It
        /// reads with Read and wraps the result in Task.FromResult, and like the synchronous
        /// version it returns null when there are no rows.
        /// </summary>
        public static async Task<List<T>> MapToList<T>(this DbDataReader dr, CancellationToken cancellationToken) where T : new()
        {
            if (dr != null && dr.HasRows)
            {
                Type typeEntity = typeof(T);
                List<T> lst = new List<T>();
                Dictionary<string, System.Reflection.PropertyInfo> columns = new Dictionary<string, System.Reflection.PropertyInfo>();
                columns = typeEntity.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).ToDictionary(p => p.Name.ToUpper());

                while (dr.Read())
                {
                    // Cancellation ends the loop by returning the rows mapped so far instead of
                    // throwing OperationCanceledException.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return await Task.FromResult(lst);
                    }

                    T entity = new T();
                    for (int fieldIndex = 0; fieldIndex < dr.FieldCount; fieldIndex++)
                    {
                        if (columns.ContainsKey(dr.GetName(fieldIndex).ToUpper()))
                        {
                            var prop = columns[dr.GetName(fieldIndex).ToUpper()];
                            if (prop != null && prop.CanWrite)
                            {
                                prop.SetValue(
                                    entity,
                                    (dr.GetValue(fieldIndex) == DBNull.Value) ? null : dr.GetValue(fieldIndex),
                                    null);
                            }
                        }
                    }
                    lst.Add(entity);
                }
                return await Task.FromResult(lst);
            }//has rows
            return null!;
        }
    }
}
