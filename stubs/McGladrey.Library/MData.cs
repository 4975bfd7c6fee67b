// Replacement of the maker's data library (McGladrey.Library.MData): the parts build SqlCommand and
// SqlParameter objects as for SQL Server; MData runs them on the stand-in MariaDB through
// MySqlConnector, copying names, directions and values, and copies output and return values back.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MySqlConnector;

namespace McGladrey.Library
{
    public static partial class MData
    {
        public static string GetConnectionString() { return Asi.HostDatabase.ConnectionString; }

        #region parameters

        public static SqlParameter NewSqlParameter(string name, SqlDbType type, object value)
        {
            return new SqlParameter(name, type) { Value = value ?? DBNull.Value, IsNullable = true };
        }

        public static SqlParameter NewSqlParameter(string name, SqlDbType type, int size, object value)
        {
            return new SqlParameter(name, type, size) { Value = value ?? DBNull.Value, IsNullable = true };
        }

        public static SqlParameter NewSqlParameter(string name, SqlDbType type, int size, object value, ParameterDirection direction)
        {
            return new SqlParameter(name, type, size) { Value = value ?? DBNull.Value, Direction = direction, IsNullable = true };
        }

        public static SqlParameter NewSqlParameter(string name, SqlDbType type, int size, object value, ParameterDirection direction, bool nullable)
        {
            return new SqlParameter(name, type, size) { Value = value ?? DBNull.Value, Direction = direction, IsNullable = nullable };
        }

        public static SqlParameter NewSqlParameter(string name, SqlDbType type, object value, ParameterDirection direction, bool nullable)
        {
            return new SqlParameter(name, type) { Value = value ?? DBNull.Value, Direction = direction, IsNullable = nullable };
        }

        public static SqlParameter NewSqlParameter(string name, SqlDbType type, object value, ParameterDirection direction, bool nullable, byte precision, byte scale)
        {
            return new SqlParameter(name, type) { Value = value ?? DBNull.Value, Direction = direction, IsNullable = nullable, Precision = precision, Scale = scale };
        }

        #endregion

        #region execution

        public static DataTable ReadQuery(string query) { return ReadQuery(query, CommandType.Text); }

        public static DataTable ReadQuery(string query, CommandType type, params SqlParameter[] parameters)
        {
            return ReadQuery(NewCommand(query, type, parameters));
        }

        public static DataTable ReadQuery(string query, CommandType type, IEnumerable<SqlParameter> parameters)
        {
            return ReadQuery(NewCommand(query, type, parameters.ToArray()));
        }

        public static DataTable ReadQuery(SqlCommand command)
        {
            using (var ds = Run(command, c => { var d = new DataSet(); Fill(c, d); return d; }))
            {
                var table = ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
                ds.Tables.Remove(table);
                return table;
            }
        }

        public static DataSet ReadQueryMulti(string query, CommandType type, params SqlParameter[] parameters)
        {
            return Run(NewCommand(query, type, parameters), c => { var d = new DataSet(); Fill(c, d); return d; });
        }

        public static object ExecuteScalar(string query, CommandType type, params SqlParameter[] parameters)
        {
            return ExecuteScalar(NewCommand(query, type, parameters));
        }

        public static object ExecuteScalar(string query, CommandType type, IEnumerable<SqlParameter> parameters)
        {
            return ExecuteScalar(NewCommand(query, type, parameters.ToArray()));
        }

        /// <summary>The first column of the first row of the last result that has rows, as SQL Server reports it.</summary>
        public static object ExecuteScalar(SqlCommand command)
        {
            return Run(command, c =>
            {
                object result = null;
                using (var r = c.ExecuteReader())
                    do
                    {
                        if (r.FieldCount > 0 && result == null && r.Read())
                            result = r.GetValue(0);
                    } while (r.NextResult());
                return result;
            });
        }

        public static int ExecuteNonQuery(string query, CommandType type, params SqlParameter[] parameters)
        {
            return ExecuteNonQuery(NewCommand(query, type, parameters));
        }

        public static int ExecuteNonQuery(string query, CommandType type, IEnumerable<SqlParameter> parameters)
        {
            return ExecuteNonQuery(NewCommand(query, type, parameters.ToArray()));
        }

        public static int ExecuteNonQuery(SqlCommand command)
        {
            return Run(command, c => c.ExecuteNonQuery());
        }

        private static SqlCommand NewCommand(string query, CommandType type, SqlParameter[] parameters)
        {
            var cmd = new SqlCommand(query) { CommandType = type };
            if (parameters != null)
                foreach (var p in parameters)
                    cmd.Parameters.Add(p);
            return cmd;
        }

        private static void Fill(MySqlCommand command, DataSet ds)
        {
            using (var r = command.ExecuteReader())
                do
                {
                    if (r.FieldCount == 0) continue;
                    var t = new DataTable();
                    t.Load(new SingleResult(r));
                    ds.Tables.Add(t);
                } while (!r.IsClosed && r.NextResult());
        }

        /// <summary>Runs the SqlCommand as a MySqlCommand and copies output and return values back.</summary>
        private static T Run<T>(SqlCommand source, Func<MySqlCommand, T> action)
        {
            using (var cn = Asi.HostDatabase.Open())
            using (var cmd = new MySqlCommand(source.CommandText, cn) { CommandType = source.CommandType })
            {
                if (source.CommandTimeout > 0) cmd.CommandTimeout = source.CommandTimeout;
                var pairs = new List<KeyValuePair<SqlParameter, MySqlParameter>>();
                foreach (SqlParameter p in source.Parameters)
                {
                    var mp = new MySqlParameter { ParameterName = p.ParameterName, Direction = p.Direction, Value = ToMySql(p) };
                    cmd.Parameters.Add(mp);
                    pairs.Add(new KeyValuePair<SqlParameter, MySqlParameter>(p, mp));
                }
                T result = action(cmd);
                foreach (var pair in pairs)
                    if (pair.Key.Direction != ParameterDirection.Input)
                        pair.Key.Value = pair.Value.Value ?? DBNull.Value;
                return result;
            }
        }

        private static object ToMySql(SqlParameter p)
        {
            var v = p.Value;
            if (v == null || v is DBNull) return DBNull.Value;
            if (v is Guid g) return g.ToString();
            if (p.SqlDbType == SqlDbType.Bit) return Convert.ToBoolean(v);
            return v;
        }

        /// <summary>Hands DataTable.Load one result of a reader that holds several.</summary>
        private sealed class SingleResult : System.Data.Common.DbDataReader
        {
            private readonly MySqlDataReader _r;
            public SingleResult(MySqlDataReader r) { _r = r; }
            public override bool NextResult() => false;
            public override bool Read() => _r.Read();
            public override int FieldCount => _r.FieldCount;
            public override bool HasRows => _r.HasRows;
            public override bool IsClosed => false;
            public override int RecordsAffected => _r.RecordsAffected;
            public override int Depth => 0;
            public override object this[int ordinal] => _r[ordinal];
            public override object this[string name] => _r[name];
            public override DataTable GetSchemaTable() => _r.GetSchemaTable();
            public override string GetName(int ordinal) => _r.GetName(ordinal);
            public override Type GetFieldType(int ordinal) => _r.GetFieldType(ordinal);
            public override string GetDataTypeName(int ordinal) => _r.GetDataTypeName(ordinal);
            public override int GetOrdinal(string name) => _r.GetOrdinal(name);
            public override object GetValue(int ordinal) => _r.GetValue(ordinal);
            public override int GetValues(object[] values) => _r.GetValues(values);
            public override bool IsDBNull(int ordinal) => _r.IsDBNull(ordinal);
            public override bool GetBoolean(int ordinal) => _r.GetBoolean(ordinal);
            public override byte GetByte(int ordinal) => _r.GetByte(ordinal);
            public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => _r.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
            public override char GetChar(int ordinal) => _r.GetChar(ordinal);
            public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => _r.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
            public override Guid GetGuid(int ordinal) => _r.GetGuid(ordinal);
            public override short GetInt16(int ordinal) => _r.GetInt16(ordinal);
            public override int GetInt32(int ordinal) => _r.GetInt32(ordinal);
            public override long GetInt64(int ordinal) => _r.GetInt64(ordinal);
            public override DateTime GetDateTime(int ordinal) => _r.GetDateTime(ordinal);
            public override string GetString(int ordinal) => _r.GetString(ordinal);
            public override decimal GetDecimal(int ordinal) => _r.GetDecimal(ordinal);
            public override double GetDouble(int ordinal) => _r.GetDouble(ordinal);
            public override float GetFloat(int ordinal) => _r.GetFloat(ordinal);
            public override System.Collections.IEnumerator GetEnumerator() => _r.GetEnumerator();
        }

        #endregion
    }
}
