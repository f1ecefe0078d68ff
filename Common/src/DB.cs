/*
 * Static helpers for MySQL through MySql.Data: they build an Entity Framework connection string,
 * fill DataTables, run one statement or a batch in a single transaction, and copy entity objects
 * into other classes or a DataTable by reflection. ExcuteSQL and ExcuteSQLs open and close the
 * connection themselves, so callers must pass it closed. FillDataTable and GetFirst leave opening
 * to the adapter's Fill.
 */
namespace Common
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Objects.DataClasses;
    using System.Reflection;
    using MySql.Data.MySqlClient;

    public class DB
    {
        public static string EntityConnectionString<T>(string connectionString) where T : System.Data.Objects.ObjectContext
        {
            return string.Format("metadata=res://*/{0}.csdl|res://*/{0}.ssdl|res://*/{0}.msl;provider=MySql.Data.MySqlClient;provider connection string=\"{1}\"", typeof(T).Name, connectionString);
        }

        public static int FillDataTable(System.Data.DataTable table, string sql, MySqlDataAdapter adapter, MySqlConnection connection)
        {
            // Any earlier SelectCommand on the shared adapter is replaced on each call.
            adapter.SelectCommand = new MySqlCommand(sql, connection);
            // ADO.NET measures this in seconds, so 100000 allows roughly 27.8 hours.
            adapter.SelectCommand.CommandTimeout = 100000;
            // Fill appends to existing rows, so clearing first means the returned count and the
            // table hold only this query's rows.
            table.Clear();
            return adapter.Fill(table);
        }

        public static int ExcuteSQL(string sql, MySqlConnection connection)
        {
            MySqlCommand command = new MySqlCommand(sql, connection);
            // The connection must be closed on entry because Open is called here; it is closed
            // again whether or not ExecuteNonQuery throws.
            connection.Open();
            try
            {
                return command.ExecuteNonQuery();
            }
            finally
            {
                connection.Close();
            }
        }

        public static void ExcuteSQLs(List<string> sqls, MySqlConnection connection)
        {
            connection.Open();
            // Every statement runs in this one transaction, so the batch commits as a whole or not
            // at all.
            MySqlTransaction tran = connection.BeginTransaction();
            MySqlCommand command = new MySqlCommand();
            command.Connection = connection;
            command.Transaction = tran;
            try
            {
                // Statements run in list order; an empty list commits an empty transaction.
                foreach (string sql in sqls)
                {
                    command.CommandText = sql;
                    command.ExecuteNonQuery();
                }
                tran.Commit();
            }
            catch (Exception ex)
            {
                // The first failing statement ends the loop, so later ones never run; after
                // rollback the original exception propagates, or the rollback's own exception if
                // Rollback throws.
                try
                {
                    tran.Rollback();
                    throw ex;
                }
                catch (Exception ex1)
                {
                    throw ex1;
                }
            }
            finally
            {
                // Closed after the commit, and after a failure or a failed rollback as well.
                connection.Close();
            }
        }

        public static T GetFirst<T>(DataTable dataTable, string sql, MySqlDataAdapter mySqlDataAdapter, MySqlConnection mySqlConnection) where T : class
        {
            // Rows[0] is a DataRow, so the `as T` cast yields null unless T is DataRow or a type
            // it derives from.
            if (FillDataTable(dataTable, sql, mySqlDataAdapter, mySqlConnection) > 0)
                return dataTable.Rows[0] as T;
            return null;
        }

        public static T Convert<T>(EntityObject entity) where T : class
        {
            if (entity == null)
                return null;
            // T needs a public parameterless constructor, or this throws before any copying.
            T result = Activator.CreateInstance<T>();
            Common.Data.FromEntity(entity, result);
            return result;
        }

        public static DataTable Convert(List<EntityObject> source)
        {
            DataTable result = new DataTable();
            if (source == null || source.Count == 0)
                return result;
            // Columns come from the first element's type, so every element must be of that type
            // for GetValue to succeed.
            Type tp = source[0].GetType();
            PropertyInfo[] pis = tp.GetProperties();
            List<PropertyInfo> properties = new List<PropertyInfo>();
            foreach (PropertyInfo pi in pis)
            {
                // Only properties carrying EdmScalarPropertyAttribute become columns; navigation
                // properties and other members are left out.
                object[] cas = pi.GetCustomAttributes(typeof(EdmScalarPropertyAttribute), false);
                if (cas.Length > 0)
                {
                    result.Columns.Add(pi.Name, pi.PropertyType);
                    properties.Add(pi);
                }
            }

            foreach (EntityObject eo in source)
            {
                // The collected property list keeps the same column order for every row.
                DataRow dr = result.NewRow();
                foreach (PropertyInfo pi in properties)
                {
                    dr[pi.Name] = pi.GetValue(eo, null);
                }
                result.Rows.Add(dr);
            }

            return result;
        }

        /// <summary>
        /// Items are cloned one by one in list order; a null list throws at the foreach.
        /// </summary>
        public static List<T> Convert<T,S>(List<S> list) where T:class
        {
            List<T> result = new List<T>();
            foreach(S s in list)
            {
                result.Add(Data.Clone<T>(s));
            }
            return result;
        }
    }
}
