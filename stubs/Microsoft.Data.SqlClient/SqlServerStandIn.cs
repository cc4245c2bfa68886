// Stands in for SQL Server, for Setup's database steps, when the SQLSERVER_DATA environment variable names a folder:
// that folder is the server, whatever server name the connection gives, and each database is one SQLite file
// <Database>.db in it (Mono.Data.Sqlite). master.db holds the server's logins and their server roles (a new folder's
// master makes the user running it a sysadmin, as SQL Server's setup does); each database holds its users and role
// members. It answers the statements Setup's WebApiDatabase sends, from what the files hold; anything else fails.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;
using Classic = System.Data.SqlClient;

namespace Microsoft.Data.SqlClient
{
    internal sealed class SqlServerStandIn
    {
        private const string CreateWindowsLogin =
            "IF SUSER_ID(@login) IS NULL BEGIN DECLARE @sql nvarchar(600) = N'CREATE LOGIN ' + QUOTENAME(@login) + N' FROM WINDOWS'; EXEC sp_executesql @sql; END";

        private const string CreateUserAsOwner =
            "DECLARE @user sysname = (SELECT dp.name FROM sys.database_principals dp JOIN sys.server_principals sp ON sp.sid = dp.sid WHERE sp.name = @login); " +
            "DECLARE @sql nvarchar(600); IF @user IS NULL BEGIN SET @sql = N'CREATE USER ' + QUOTENAME(@login) + N' FOR LOGIN ' + QUOTENAME(@login); " +
            "EXEC sp_executesql @sql; SET @user = @login; END IF @user <> N'dbo' AND IS_ROLEMEMBER(N'db_owner', @user) = 0 BEGIN " +
            "SET @sql = N'ALTER ROLE db_owner ADD MEMBER ' + QUOTENAME(@user); EXEC sp_executesql @sql; END";

        private readonly string folder;
        private readonly string login;
        private string database;

        public static string Folder => Environment.GetEnvironmentVariable("SQLSERVER_DATA") is { Length: > 0 } folder ? folder : null;

        /// <summary>Signs in as the connection string says: a login master holds, with its password for a SQL Server login.</summary>
        public SqlServerStandIn(string connectionString)
        {
            var builder = new Classic.SqlConnectionStringBuilder(connectionString);
            folder = Folder;
            if (!Directory.Exists(folder))
                throw new SqlException($"A network-related error occurred while establishing a connection to SQL Server: the SQL Server stand-in's folder {folder} does not exist.", 53);
            login = builder.IntegratedSecurity ? Environment.UserDomainName + "\\" + Environment.UserName : builder.UserID;

            if (!File.Exists(FileOf("master")))
                Query("master", "CREATE TABLE server_principals (name TEXT PRIMARY KEY COLLATE NOCASE, type TEXT NOT NULL, password TEXT); " +
                    "CREATE TABLE server_role_members (role TEXT NOT NULL, member TEXT NOT NULL COLLATE NOCASE); " +
                    "INSERT INTO server_principals VALUES (@login, 'U', NULL); INSERT INTO server_role_members VALUES ('sysadmin', @login)",
                    ("@login", Environment.UserDomainName + "\\" + Environment.UserName));
            var known = Query("master", "SELECT password FROM server_principals WHERE name = @login AND type = @type",
                ("@login", login), ("@type", builder.IntegratedSecurity ? "U" : "S"));
            if (known.Rows.Count == 0 || !builder.IntegratedSecurity && !Equals(known.Rows[0][0], builder.Password))
                throw new SqlException($"Login failed for user '{login}'.", 18456);

            // With no Initial Catalog this opens master, where SQL Server would open the login's
            // default database.
            database = builder.InitialCatalog is { Length: > 0 } catalog ? catalog : "master";
            if (!File.Exists(FileOf(database)))
                throw new SqlException($"Cannot open database \"{database}\" requested by the login. The login failed.", 4060);
        }

        /// <summary>One statement or batch, with its parameters: a scalar, a DataTable of rows, or null.</summary>
        public object Execute(string text, Classic.SqlParameterCollection parameters)
        {
            var values = parameters.Cast<Classic.SqlParameter>().Select(p => (p.ParameterName, p.Value)).ToArray();
            object Value(string name) => values.First(v => v.ParameterName == name).Value;
            string statement = Regex.Replace(text.Trim(), @"\s+", " ");
            Match match = null;
            bool Is(string pattern) => (match = Regex.Match(statement, "^" + pattern + "$", RegexOptions.IgnoreCase)).Success;

            if (Is(@"SELECT SUSER_SNAME\(\)"))
                return login;
            if (Is(@"SELECT CASE WHEN IS_SRVROLEMEMBER\('sysadmin'\) = 1 OR IS_SRVROLEMEMBER\('dbcreator'\) = 1 THEN 1 ELSE 0 END"))
                return CanCreateDatabase() ? 1 : 0;
            if (Is(@"SELECT DB_ID\(@db\)"))
                return DatabaseId((string)Value("@db"));
            if (Is(@"SELECT COUNT\(\*\) FROM (?:\[(\w+)\]\.)?INFORMATION_SCHEMA\.TABLES WHERE TABLE_NAME = '(\w+)'"))
                return Query(match.Groups[1].Success ? Existing(match.Groups[1].Value) : database,
                    "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = @name", ("@name", match.Groups[2].Value)).Rows[0][0];
            if (Is(@"CREATE DATABASE \[(\w+)\]"))
                return CreateDatabase(match.Groups[1].Value);
            if (Is(@"USE \[(\w+)\]"))
                return database = Existing(match.Groups[1].Value);
            // Column types reach SQLite only as affinities, with (max) dropped, so lengths and
            // types are not enforced as SQL Server enforces them.
            if (Is(@"CREATE TABLE \[dbo\]\.\[\w+\] \(.*\)") || Is(@"CREATE (?:UNIQUE )?INDEX \[\w+\] ON \[dbo\]\.\[\w+\] \(.*\)"))
                return Query(database, Regex.Replace(statement.Replace("[dbo].", ""), @"\(max\)", "", RegexOptions.IgnoreCase));
            // Any name is recorded as a Windows login here; SQL Server refuses a name that Windows
            // cannot resolve.
            if (Is(Regex.Escape(CreateWindowsLogin)))
                return Query("master", "INSERT OR IGNORE INTO server_principals VALUES (@login, 'U', NULL)", ("@login", Value("@login")));
            if (Is(Regex.Escape(CreateUserAsOwner)))
                return Query(database, "INSERT INTO database_principals SELECT @login, @login WHERE NOT EXISTS (SELECT 1 FROM database_principals WHERE login = @login); " +
                    "INSERT INTO database_role_members SELECT 'db_owner', name FROM database_principals WHERE login = @login AND name <> 'dbo' " +
                    "AND name NOT IN (SELECT member FROM database_role_members WHERE role = 'db_owner')", ("@login", Value("@login")));
            if (Is(@"SELECT COUNT\(\*\) FROM dbo\.AspNetUsers WHERE UserName = @name"))
                return Query(database, "SELECT COUNT(*) FROM AspNetUsers WHERE UserName = @name", values).Rows[0][0];
            if (Is(@"INSERT dbo\.AspNetUsers (\(.*\)) VALUES (\(.*\))"))
                return Query(database, $"INSERT INTO AspNetUsers {match.Groups[1].Value} VALUES {match.Groups[2].Value}", values);
            if (Is(@"SELECT LOWER\(CAST\(AddOnGuid AS nvarchar\(64\)\)\), ISNULL\(AddOnTitle, ''\), ISNULL\(AddOnVersion, ''\) FROM \[Sage200Configuration\]\.dbo\.tblAddOn WHERE AddOnGuid IS NOT NULL"))
                return Query(Existing("Sage200Configuration"),
                    "SELECT LOWER(CAST(AddOnGuid AS TEXT)), IFNULL(AddOnTitle, ''), IFNULL(AddOnVersion, '') FROM tblAddOn WHERE AddOnGuid IS NOT NULL");

            throw new SqlException("The SQL Server stand-in does not answer this statement: " + statement, 0);
        }

        private bool CanCreateDatabase() => Convert.ToInt64(Query("master",
            "SELECT COUNT(*) FROM server_role_members WHERE member = @login AND role IN ('sysadmin', 'dbcreator')", ("@login", login)).Rows[0][0]) > 0;

        /// <summary>A database's id: its place among the folder's databases; null when there is no such database.</summary>
        private object DatabaseId(string name)
        {
            var names = Directory.GetFiles(folder, "*.db").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList();
            int index = names.FindIndex(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            // Ids follow the sorted file names, so a database's id can shift when another database
            // is created; SQL Server's ids stay fixed, with its system databases first.
            return index < 0 ? DBNull.Value : (object)(short)(index + 1);
        }

        /// <summary>A new database file, owned by the login that creates it: its dbo.</summary>
        private object CreateDatabase(string name)
        {
            if (!CanCreateDatabase())
                throw new SqlException("CREATE DATABASE permission denied in database 'master'.", 262);
            if (File.Exists(FileOf(name)))
                throw new SqlException($"Database '{name}' already exists. Choose a different database name.", 1801);
            SqliteConnection.CreateFile(FileOf(name));
            return Query(name, "CREATE TABLE database_principals (name TEXT PRIMARY KEY COLLATE NOCASE, login TEXT COLLATE NOCASE); " +
                "CREATE TABLE database_role_members (role TEXT NOT NULL, member TEXT NOT NULL COLLATE NOCASE); " +
                "INSERT INTO database_principals VALUES ('dbo', @login)", ("@login", login));
        }

        private string Existing(string name) => File.Exists(FileOf(name)) ? name
            : throw new SqlException($"Database '{name}' does not exist. Make sure that the name is entered correctly.", 911);

        /// <summary>The database's file: the folder's <c>name.db</c>, its name's case aside.</summary>
        private string FileOf(string name) =>
            Directory.GetFiles(folder, "*.db").FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase))
            ?? Path.Combine(folder, name + ".db");

        /// <summary>Runs SQLite's statements on the database: a SELECT's rows, else null.</summary>
        private DataTable Query(string name, string sql, params (string Name, object Value)[] values)
        {
            using (var connection = new SqliteConnection("Data Source=" + FileOf(name)))
            using (var command = new SqliteCommand(sql, connection))
            {
                connection.Open();
                foreach (var (parameter, value) in values)
                    command.Parameters.AddWithValue(parameter, value);
                if (!sql.StartsWith("SELECT", StringComparison.Ordinal))
                {
                    command.ExecuteNonQuery();
                    return null;
                }
                var table = new DataTable();
                using (var reader = command.ExecuteReader())
                    table.Load(reader);
                return table;
            }
        }
    }
}
