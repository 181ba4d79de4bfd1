// Stand-in for System.Data.OracleClient. No Oracle server or Oracle client library can be had
// here, so this hands the SQL, as the service writes it, to SQLite through Mono.Data.Sqlite. One
// Oracle service is one SQLite file, <SERVICE_NAME>.db, in the folder that the appSetting
// OracleDataFolder names (relative to the program's folder); the USER ID is attached as the schema
// that qualifies table names. HOST and PORT are not dialled. Only the members the service calls
// are here.
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OracleClient
{
    public sealed class OracleConnection : IDisposable
    {
        readonly string file;
        readonly string schema;

        static OracleConnection()
        {
            SqliteFunction.RegisterFunction(typeof(Nvl));
            SqliteFunction.RegisterFunction(typeof(ToDate));
        }

        public OracleConnection(string connectionString)
        {
            Match service = Regex.Match(connectionString, @"SERVICE_NAME=([^)]+)", RegexOptions.IgnoreCase);
            Match user = Regex.Match(connectionString, @"USER ID=([^;]+)", RegexOptions.IgnoreCase);
            if (!service.Success || !user.Success)
            {
                throw new ArgumentException("Format of the initialization string does not conform to specification.", "connectionString");
            }
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["OracleDataFolder"]);
            file = Path.Combine(folder, service.Groups[1].Value.Trim() + ".db");
            schema = user.Groups[1].Value.Trim();
        }

        internal SqliteConnection Open()
        {
            // A service with no file is refused, not created.
            SqliteConnection connection = new SqliteConnection("Data Source=" + file + ";FailIfMissing=True");
            connection.Open();
            using (SqliteCommand attach = new SqliteCommand("ATTACH DATABASE :File AS \"" + schema + "\"", connection))
            {
                attach.Parameters.AddWithValue("File", file);
                attach.ExecuteNonQuery();
            }
            return connection;
        }

        public void Dispose()
        {
        }
    }

    public sealed class OracleCommand : IDisposable
    {
        internal readonly string CommandText;
        internal readonly OracleConnection Connection;

        public OracleCommand(string commandText, OracleConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public OracleParameterCollection Parameters { get; } = new OracleParameterCollection();

        public void Dispose()
        {
        }
    }

    public sealed class OracleParameterCollection
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public void AddWithValue(string parameterName, object value)
        {
            Values.Add(parameterName, value);
        }
    }

    public sealed class OracleDataAdapter : IDisposable
    {
        public OracleDataAdapter(OracleCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }

        public OracleDataAdapter(string selectCommandText, OracleConnection selectConnection)
            : this(new OracleCommand(selectCommandText, selectConnection))
        {
        }

        public OracleCommand SelectCommand { get; }

        public int Fill(DataTable dataTable)
        {
            // Oracle's "WHERE ROWNUM=1" around an ordered query is SQLite's LIMIT 1.
            string sql = Regex.Replace(SelectCommand.CommandText, @"\bWHERE\s+ROWNUM\s*=\s*1\b", "LIMIT 1", RegexOptions.IgnoreCase);
            List<object[]> rows = new List<object[]>();
            using (SqliteConnection connection = SelectCommand.Connection.Open())
            {
                using (SqliteCommand command = new SqliteCommand(sql, connection))
                {
                    foreach (KeyValuePair<string, object> parameter in SelectCommand.Parameters.Values)
                    {
                        command.Parameters.AddWithValue(parameter.Key, parameter.Value);
                    }
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            object[] values = new object[reader.FieldCount];
                            reader.GetValues(values);
                            rows.Add(values);
                        }
                        // Oracle upper-cases unquoted names and aliases.
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            dataTable.Columns.Add(reader.GetName(i).ToUpperInvariant(), ColumnType(reader.GetDataTypeName(i), reader.GetFieldType(i), rows, i));
                        }
                    }
                }
            }
            foreach (object[] values in rows)
            {
                dataTable.Rows.Add(values);
            }
            return rows.Count;
        }

        public void Dispose()
        {
        }

        // A declared NUMERIC, DATE or VARCHAR2 column keeps its type. An expression has none, and
        // SQLite types each of its values alone, so it takes the type of its first value: a number
        // is Oracle's NUMBER, a decimal (1234.5 stays 1234.5 after a 99), and to_date's date comes
        // back as SQLite's date text.
        static Type ColumnType(string declaredType, Type fieldType, List<object[]> rows, int column)
        {
            if (declaredType != "")
            {
                return fieldType;
            }
            foreach (object[] values in rows)
            {
                DateTime date;
                if (values[column] is long || values[column] is double)
                {
                    return typeof(decimal);
                }
                if (values[column] is string)
                {
                    return DateTime.TryParseExact((string)values[column], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? typeof(DateTime) : typeof(string);
                }
            }
            return typeof(string);
        }
    }

    [SqliteFunction(Name = "nvl", Arguments = 2, FuncType = FunctionType.Scalar)]
    class Nvl : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            return Convert.IsDBNull(args[0]) ? args[1] : args[0];
        }
    }

    // to_date(text, 'MM/DD/YYYY'): Oracle's format with .NET's letters for day and year.
    [SqliteFunction(Name = "to_date", Arguments = 2, FuncType = FunctionType.Scalar)]
    class ToDate : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            return DateTime.ParseExact((string)args[0], ((string)args[1]).Replace("DD", "dd").Replace("YYYY", "yyyy"), CultureInfo.InvariantCulture);
        }
    }
}
