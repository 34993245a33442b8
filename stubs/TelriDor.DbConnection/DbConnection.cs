// Stand-in for the ERP host's TelriDor.DbConnection (SQL Server data access), which can't be had here.
// The SQL runs as given on SQLite (Mono.Data.Sqlite) through Dapper: one SQLite file per database in
// the folder of the "DataFolder" setting, attached to each connection as schema "dbo". Beside binding a list
// to "IN (@name)" as the host does and numbering a CREATE TABLE's INT IDENTITY(1,1) column, no statement is
// rewritten; SQL that SQLite can't run raises the engine's error.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Dapper;
using Mono.Data.Sqlite;

namespace TelriDor.DbConnection
{
    public interface IConnectionStringProvider
    {
        string GetConnectionString(string dbname);
    }

    public class ConnectionStringProvider : IConnectionStringProvider
    {
        public string GetConnectionString(string dbname)
        {
            return ConnectionUtils.GetConnectionString(dbname);
        }
    }

    public static class ConnectionUtils
    {
        /// <summary>Name of the master database's file.</summary>
        public const string FxMasterName = "FxMaster";

        public static string DataFolder
        {
            get
            {
                string folder = ConfigurationManager.AppSettings["DataFolder"] ?? "App_Data";
                return Path.IsPathRooted(folder) ? folder : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder);
            }
        }

        public static string GetConnectionString(string dbname)
        {
            return "Data Source=" + Path.Combine(DataFolder, dbname + ".db");
        }

        /// <summary>The signed-in ERP session's database (SessionManager.DataBase).</summary>
        public static string GetSessionConnectionString()
        {
            return GetConnectionString(ConfigurationManager.AppSettings["SessionDataBase"]);
        }
    }

    public interface IDbContextFactory
    {
        IDbContext CreateDbContext(string connectionString);

        IDbContext CreateFxMaster();

        IDbContext Create();
    }

    public class SqlDbContextFactory : IDbContextFactory
    {
        public IDbContext CreateDbContext(string connectionString)
        {
            return new SqliteDbContext(connectionString);
        }

        public IDbContext CreateFxMaster()
        {
            return CreateDbContext(ConnectionUtils.GetConnectionString(ConnectionUtils.FxMasterName));
        }

        public IDbContext Create()
        {
            return CreateDbContext(ConnectionUtils.GetSessionConnectionString());
        }
    }

    /// <summary>Parameters of a call; Dapper's DynamicParameters does the work.</summary>
    public class SqlDbParameters : DynamicParameters
    {
    }

    /// <summary>First row of a result, read by column name regardless of case.</summary>
    public class DbRow
    {
        private readonly DataRow _row;

        public DbRow(DataRow row)
        {
            _row = row;
        }

        public T GetValue<T>(string column)
        {
            return As(_row[column], default(T));
        }

        /// <summary>A database value as T, or the default for NULL.</summary>
        internal static T As<T>(object value, T defaultValue)
        {
            if (value == null || value == DBNull.Value)
            {
                return defaultValue;
            }
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)Convert.ChangeType(value, type);
        }
    }

    public interface IDbContext : IDisposable
    {
        DataTable QueryDataTable(string sql, object param = null, IDbTransaction transaction = null, int? commandTimeout = null, CommandType? commandType = null, bool wirteRecord = false);

        DataTable[] ExecuteProcedureEx(string sql, object param = null, IDbTransaction transaction = null, int? commandTimeout = null, CommandType? commandType = null, bool wirteRecord = false);

        int Execute(string sql, object param = null, IDbTransaction transaction = null, int? commandTimeout = null, CommandType? commandType = null);

        int ExecuteNonQueryProcedure(string procedure, SqlDbParameters param = null, IDbTransaction transaction = null);

        T QuerySingle<T>(string sql, object param = null, IDbTransaction transaction = null);

        T QueryFirstOrDefault<T>(string sql, object param = null, IDbTransaction transaction = null, int? commandTimeout = null);

        dynamic QueryFirstOrDefault(string sql, object param = null, IDbTransaction transaction = null);

        T ExecuteScalar<T>(string sql, object param = null, IDbTransaction transaction = null);

        T ExecuteSingle<T>(T defaultValue, string sql, object param = null);

        T ExecuteSingle<T>(string sql, object param = null);

        IEnumerable<T> Query<T>(string sql, object param = null, IDbTransaction transaction = null, bool buffered = true);

        DbRow SelectFirstRow(string sql, object param = null);

        IDbTransaction BeginTransaction();

        void Commit();

        void Rollback();

        bool HasBeginTransaction();
    }

    public class SqliteDbContext : IDbContext
    {
        private readonly SqliteConnection _connection;
        private IDbTransaction _transaction;

        public SqliteDbContext(string connectionString)
        {
            string file = new SqliteConnectionStringBuilder(connectionString).DataSource;
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            _connection = new SqliteConnection("Data Source=:memory:");
            _connection.Open();
            TSqlFunctions.Register();
            _connection.Execute("ATTACH DATABASE @file AS dbo", new { file });
        }

        /// <summary>
        /// The SQL as the host's data access runs it: a list bound to "IN (@name)" is the list of its items, as
        /// for "IN @name" (Dapper would make one row value of it), and a CREATE TABLE's INT IDENTITY(1,1) column
        /// is numbered as SQLite's INTEGER PRIMARY KEY AUTOINCREMENT.
        /// </summary>
        private static string Prepare(string sql, object param)
        {
            if (Regex.IsMatch(sql, @"\bCREATE\s+TABLE\b", RegexOptions.IgnoreCase))
            {
                sql = Regex.Replace(sql, @"\bINT\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)", "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
            }
            return Regex.Replace(sql, @"\(\s*@(\w+)\s*\)", match => ParameterValue(param, match.Groups[1].Value) is IEnumerable list && !(list is string) && !(list is byte[]) ? "@" + match.Groups[1].Value : match.Value);
        }

        /// <summary>The value bound to a parameter name, from any parameter object that Dapper takes.</summary>
        private static object ParameterValue(object param, string name)
        {
            switch (param)
            {
                case DynamicParameters parameters:
                    string key = parameters.ParameterNames.FirstOrDefault(parameter => string.Equals(parameter, name, StringComparison.OrdinalIgnoreCase));
                    return key == null ? null : parameters.Get<object>(key);
                case IEnumerable<KeyValuePair<string, object>> pairs:
                    return pairs.FirstOrDefault(pair => string.Equals(pair.Key.TrimStart('@'), name, StringComparison.OrdinalIgnoreCase)).Value;
                default:
                    return param?.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)?.GetValue(param);
            }
        }

        private IDbTransaction Current(IDbTransaction transaction)
        {
            return transaction ?? _transaction;
        }

        public DataTable QueryDataTable(string sql, object param = null, IDbTransaction transaction = null, int? commandTimeout = null, CommandType? commandType = null, bool wirteRecord = false)
        {
            return ExecuteProcedureEx(sql, param, transaction, commandTimeout, commandType).FirstOrDefault() ?? new DataTable();
        }

        public DataTable[] ExecuteProcedureEx(string sql, object param = null, IDbTransaction transaction = null, int? commandTimeout = null, CommandType? commandType = null, bool wirteRecord = false)
        {
            var tables = new List<DataTable>();
            using (IDataReader reader = _connection.ExecuteReader(Prepare(sql, param), param, Current(transaction), commandTimeout, commandType))
            {
                while (!reader.IsClosed)
                {
                    var table = new DataTable();
                    table.Load(reader);
                    tables.Add(WithInt32(table));
                }
            }
            return tables.ToArray();
        }

        /// <summary>
        /// SQLite gives every integer as Int64, where SQL Server gives int (COUNT, INT columns) as Int32:
        /// an Int64 column whose values all fit is turned into Int32.
        /// </summary>
        private static DataTable WithInt32(DataTable table)
        {
            var columns = table.Columns.Cast<DataColumn>()
                .Where(column => column.DataType == typeof(long) && table.Rows.Cast<DataRow>().All(row => row.IsNull(column) || Math.Abs((long)row[column]) <= int.MaxValue))
                .Select(column => column.Ordinal).ToList();
            if (columns.Count == 0)
            {
                return table;
            }
            DataTable converted = table.Clone();
            columns.ForEach(ordinal => converted.Columns[ordinal].DataType = typeof(int));
            foreach (DataRow row in table.Rows)
            {
                converted.ImportRow(row);
            }
            return converted;
        }

        public int Execute(string sql, object param = null, IDbTransaction transaction = null, int? commandTimeout = null, CommandType? commandType = null)
        {
            return _connection.Execute(Prepare(sql, param), param, Current(transaction), commandTimeout, commandType);
        }

        public int ExecuteNonQueryProcedure(string procedure, SqlDbParameters param = null, IDbTransaction transaction = null)
        {
            return _connection.Execute(Prepare(procedure, param), param, Current(transaction), null, CommandType.StoredProcedure);
        }

        public T QuerySingle<T>(string sql, object param = null, IDbTransaction transaction = null)
        {
            return _connection.QuerySingle<T>(Prepare(sql, param), param, Current(transaction));
        }

        public T QueryFirstOrDefault<T>(string sql, object param = null, IDbTransaction transaction = null, int? commandTimeout = null)
        {
            return _connection.QueryFirstOrDefault<T>(Prepare(sql, param), param, Current(transaction), commandTimeout);
        }

        public dynamic QueryFirstOrDefault(string sql, object param = null, IDbTransaction transaction = null)
        {
            return _connection.QueryFirstOrDefault(Prepare(sql, param), param, Current(transaction));
        }

        public T ExecuteScalar<T>(string sql, object param = null, IDbTransaction transaction = null)
        {
            return _connection.ExecuteScalar<T>(Prepare(sql, param), param, Current(transaction));
        }

        public T ExecuteSingle<T>(T defaultValue, string sql, object param = null)
        {
            return DbRow.As(_connection.ExecuteScalar(Prepare(sql, param), param, _transaction), defaultValue);
        }

        public T ExecuteSingle<T>(string sql, object param = null)
        {
            return ExecuteSingle(default(T), sql, param);
        }

        public IEnumerable<T> Query<T>(string sql, object param = null, IDbTransaction transaction = null, bool buffered = true)
        {
            return _connection.Query<T>(Prepare(sql, param), param, Current(transaction), buffered);
        }

        public DbRow SelectFirstRow(string sql, object param = null)
        {
            DataTable table = QueryDataTable(sql, param);
            return table.Rows.Count == 0 ? null : new DbRow(table.Rows[0]);
        }

        public IDbTransaction BeginTransaction()
        {
            _transaction = _connection.BeginTransaction();
            return _transaction;
        }

        public void Commit()
        {
            _transaction?.Commit();
            _transaction = null;
        }

        public void Rollback()
        {
            _transaction?.Rollback();
            _transaction = null;
        }

        public bool HasBeginTransaction()
        {
            return _transaction != null;
        }

        public void Dispose()
        {
            _transaction?.Dispose();
            _connection.Dispose();
        }
    }

    /// <summary>
    /// T-SQL scalar functions that the given SQL calls by plain name, as SQLite functions (ISNULL can't be one:
    /// it is a keyword in SQLite).
    /// </summary>
    internal static class TSqlFunctions
    {
        private static bool _registered;

        public static void Register()
        {
            if (_registered)
            {
                return;
            }
            SqliteFunction.RegisterFunction(typeof(GetDate));
            SqliteFunction.RegisterFunction(typeof(NewId));
            _registered = true;
        }

        /// <summary>
        /// GETDATE here gives the local time as text in the form yyyy-MM-dd HH:mm:ss.fff, whereas
        /// SQL Server's GETDATE gives a datetime value.
        /// </summary>
        [SqliteFunction(Name = "GETDATE", Arguments = 0, FuncType = FunctionType.Scalar)]
        private class GetDate : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            }
        }

        /// <summary>
        /// NEWID here gives a new GUID as upper-case hyphenated text, whereas SQL Server's NEWID
        /// gives a uniqueidentifier value.
        /// </summary>
        [SqliteFunction(Name = "NEWID", Arguments = 0, FuncType = FunctionType.Scalar)]
        private class NewId : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                return Guid.NewGuid().ToString().ToUpper();
            }
        }
    }
}

namespace TelriDor.DbConnection
{
    /// <summary>Extension helpers that the host's data layer brings along.</summary>
    public static class DbConnectionExtensions
    {
        public static List<T> AsList<T>(this IEnumerable<T> source)
        {
            return source as List<T> ?? source.ToList();
        }

        public static int ParseToInt(this object value, int defaultValue = 0)
        {
            int result;
            return value != null && int.TryParse(value.ToString(), out result) ? result : defaultValue;
        }

        public static string AsEmptyIfNull(this string value)
        {
            return value ?? string.Empty;
        }

        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }
    }

    public static class CustomDapperExtensions
    {
        public static IEnumerable<T> Query<T>(IDbContext context, string sql, SqlDbParameters param)
        {
            return context.Query<T>(sql, param);
        }
    }
}
