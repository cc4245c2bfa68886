/*
 * Checks and prepares the SQL Server side of the install: it validates a database name, inspects a
 * server for the Welcome page, creates the database and its sign-in tables from a script, grants
 * the app pool's Windows account db_owner, and adds API sign-ins. Each public method opens its own
 * connection from the target's admin connection string, against master for server-level work and
 * against the chosen database for the rest. Methods that splice a database name into SQL text call
 * RequireValidName first, while other values go in as parameters through Scalar and Execute.
 * GrantPoolAccountAsync and the sign-in methods expect the database and its AspNetUsers table that
 * EnsureAsync creates.
 */
using System.Data;
using System.Text.RegularExpressions;
using Microsoft.Data.SqlClient;

namespace Draroro.Sage200.WebAPI.Setup.Core;

/// <summary>
/// The SQL Server and Sage 200 checks for the Web API install.
/// </summary>
public static partial class WebApiDatabase
{
    /// <summary>The Add-Ons this install relies on.</summary>
    public static readonly IReadOnlyList<RequiredAddOn> RequiredAddOns =
    [
        new("09660a9a-57c3-465a-93b5-5cbdef14185f", "Draroro Sage 200"),
        new("40d125f0-9ba7-4cd0-ae22-50e40c6dbc6b", "Draroro Sage 200 API"),
    ];

    /// <summary>
    /// The anchored pattern allows only ASCII letters, digits and underscores, 1 to 100 characters,
    /// so a name cannot close the brackets it is put between: "Sage_200" passes, while "my-db" and
    /// "" fail.
    /// </summary>
    private static Regex DatabaseNamePattern() => new(@"^[A-Za-z0-9_]{1,100}$");

    /// <summary>A SQL identifier the SQL script can take: the name is spliced into it.</summary>
    public static bool IsValidDatabaseName(string name) =>
        DatabaseNamePattern().IsMatch(name);

    /// <summary>Opens the server and gathers what the Welcome page tells the operator.</summary>
    public static async Task<SqlCheck> CheckAsync(
        SqlTarget target, string database, CancellationToken cancellationToken)
    {
        // The name is spliced into the table count below, so it is checked before any connection
        // opens.
        RequireValidName(database);

        await using var connection = new SqlConnection(target.AdminConnectionString("master"));
        await connection.OpenAsync(cancellationToken);

        // SUSER_SNAME gives the login this connection runs as, which is shown to the operator.
        string signedInAs = (string)(await Scalar(connection, "SELECT SUSER_SNAME()", cancellationToken))!;

        // Yields 1 when the login is in sysadmin or dbcreator, either of which can run CREATE
        // DATABASE.
        int canCreate = Convert.ToInt32(
            await Scalar(
                connection,
                "SELECT CASE WHEN IS_SRVROLEMEMBER('sysadmin') = 1 OR IS_SRVROLEMEMBER('dbcreator') = 1 THEN 1 ELSE 0 END",
                cancellationToken));

        // DB_ID returns NULL for a missing database, which ExecuteScalar hands back as DBNull; the
        // null test covers an empty result.
        bool exists = await Scalar(connection, "SELECT DB_ID(@db)", cancellationToken, ("@db", database)) is not DBNull and not null;
        bool tables = false;
        if (exists)
        {
            // The database may exist yet refuse this login or be offline; the table flag then
            // stays false instead of failing the whole check.
            try
            {
                // The three-part name reads that database's catalog over the master connection; an
                // AspNetUsers table marks the sign-in tables as present.
                int count = Convert.ToInt32(
                    await Scalar(
                        connection,
                        $"SELECT COUNT(*) FROM [{database}].INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'AspNetUsers'",
                        cancellationToken));
                tables = count > 0;
            }
            catch (SqlException)
            {
                // A failed count leaves the tables uncounted.
            }
        }

        // This check comes after the database checks, yet its failure throws and discards their
        // results, so the operator must pick another server.
        bool hasSage = await Scalar(connection, "SELECT DB_ID(@db)", cancellationToken, ("@db", "Sage200Configuration")) is not DBNull and not null;
        if (!hasSage)
        {
            throw new InvalidOperationException($"There is no Sage200Configuration database on {target.Server}. Choose the SQL Server that holds Sage 200.");
        }

        // Keyed case-insensitively so the lowercased GUID text from SQL matches RequiredAddOns'
        // GUIDs whatever their case.
        var found = new Dictionary<string, (string Title, string Version)>(StringComparer.OrdinalIgnoreCase);
        {
            await using var command = new SqlCommand(
                "SELECT LOWER(CAST(AddOnGuid AS nvarchar(64))), ISNULL(AddOnTitle, ''), ISNULL(AddOnVersion, '') " +
                "FROM [Sage200Configuration].dbo.tblAddOn WHERE AddOnGuid IS NOT NULL", connection);
            await using var reader = await command.ExecuteReaderAsync(cancellationToken);
            while (await reader.ReadAsync(cancellationToken))
            {
                // Trim strips padding left by the cast; a GUID listed twice keeps the last row's
                // title and version.
                found[reader.GetString(0).Trim()] = (reader.GetString(1), reader.GetString(2));
            }
        }

        // Builds one AddOnState per required Add-On, in RequiredAddOns' order, with null title and
        // version when its GUID is absent.
        var addOns = RequiredAddOns.Select(a =>
            found.TryGetValue(a.Guid, out var info)
                ? new AddOnState(a, true, info.Title, info.Version)
                : new AddOnState(a, false, null, null)).ToList();

        return new SqlCheck(target.Server, signedInAs, canCreate == 1, exists, tables, addOns);
    }

    /// <summary>
    /// The script's object batches, retargeted at the chosen database. The script opens with
    /// 'USE [DraroroWebAPI]'; everything from there is the install.
    /// </summary>
    public static IReadOnlyList<string> ObjectBatches(string script, string database)
    {
        RequireValidName(database);

        // Text before the first USE is dropped and never run.
        int start = script.IndexOf("USE [DraroroWebAPI]", StringComparison.OrdinalIgnoreCase);
        if (start < 0)
        {
            throw new InvalidDataException("DraroroWebAPI.sql has no 'USE [DraroroWebAPI]' section.");
        }

        // Replaces every bracketed occurrence, the USE line included, case-insensitively: with
        // database "Api1", "USE [DraroroWebAPI]" becomes "USE [Api1]".
        string target = script[start..]
            .Replace("[DraroroWebAPI]", $"[{database}]", StringComparison.OrdinalIgnoreCase);

        // GO is a client batch separator, not T-SQL, so the text is split on lines holding only
        // GO, and the blank pieces are dropped: "A\nGO\nB" gives "A\n" and "\nB".
        return Regex
            .Split(target, @"^\s*GO\s*$", RegexOptions.IgnoreCase | RegexOptions.Multiline)
            .Where(b => !string.IsNullOrWhiteSpace(b))
            .ToList();
    }

    /// <summary>
    /// Makes the chosen database ready for the API: creates it, and creates the sign-in
    /// tables. A database that already has them is left as it is.
    /// </summary>
    public static async Task EnsureAsync(
        SqlTarget target, string database, string script,
        IProgress<string> log, CancellationToken cancellationToken)
    {
        RequireValidName(database);

        await using (var master = new SqlConnection(target.AdminConnectionString("master")))
        {
            await master.OpenAsync(cancellationToken);
            bool exists = await Scalar(master, "SELECT DB_ID(@db)", cancellationToken, ("@db", database)) is not DBNull and not null;
            if (!exists)
            {
                // CREATE DATABASE takes no parameter for its name, hence the validated name
                // spliced in.
                await Execute(master, $"CREATE DATABASE [{database}]", cancellationToken);
                log.Report($"Created the database {database} on {target.Server}");
            }

            // Opened inside master's using block, so both connections stay open until that block
            // ends.
            await using var databaseConnection = new SqlConnection(target.AdminConnectionString(database));
            await databaseConnection.OpenAsync(cancellationToken);
            int tables = Convert.ToInt32(
                await Scalar(
                    databaseConnection,
                    "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'AspNetUsers'",
                    cancellationToken));
            // Batches run only when AspNetUsers is missing, so a rerun skips them. They run in
            // order, and a failing batch throws with the earlier ones already applied.
            if (tables == 0)
            {
                foreach (var batch in ObjectBatches(script, database))
                {
                    await Execute(databaseConnection, batch, cancellationToken);
                }

                log.Report("Created the sign-in tables (ASP.NET Identity)");
            }
            else if (exists)
            {
                // Reached only when the database was there before and already held AspNetUsers; a
                // newly created one always takes the branch above.
                log.Report($"The database {database} already exists: left as it is");
            }
        }
    }

    /// <summary>
    /// Gives the app pool's account access to that one database: a login from its username,
    /// and a user with db_owner.
    /// </summary>
    public static async Task GrantPoolAccountAsync(
        SqlTarget target, string database, string account, IProgress<string> log, CancellationToken cancellationToken)
    {
        RequireValidName(database);

        await using (var master = new SqlConnection(target.AdminConnectionString("master")))
        {
            await master.OpenAsync(cancellationToken);
            // CREATE LOGIN cannot take its name as a parameter, so dynamic SQL builds it with
            // QUOTENAME around the parameter; an existing login is left alone.
            await Execute(
                master,
                """
                IF SUSER_ID(@login) IS NULL
                BEGIN
                    DECLARE @sql nvarchar(600) = N'CREATE LOGIN ' + QUOTENAME(@login) + N' FROM WINDOWS';
                    EXEC sp_executesql @sql;
                END
                """,
                cancellationToken,
                ("@login", account));
        }

        await using var db = new SqlConnection(target.AdminConnectionString(database));
        await db.OpenAsync(cancellationToken);

        // Finds the database user mapped to the login by SID, whatever that user is named, and
        // creates one named after the login when there is none. It then adds the user to db_owner
        // unless it is dbo, which already owns the database, or is already a member.
        await Execute(
            db,
            """
            DECLARE @user sysname = (SELECT dp.name FROM sys.database_principals dp JOIN sys.server_principals sp ON sp.sid = dp.sid WHERE sp.name = @login);
            DECLARE @sql nvarchar(600);
            IF @user IS NULL
            BEGIN
                SET @sql = N'CREATE USER ' + QUOTENAME(@login) + N' FOR LOGIN ' + QUOTENAME(@login);
                EXEC sp_executesql @sql;
                SET @user = @login;
            END
            IF @user <> N'dbo' AND IS_ROLEMEMBER(N'db_owner', @user) = 0
            BEGIN
                SET @sql = N'ALTER ROLE db_owner ADD MEMBER ' + QUOTENAME(@user);
                EXEC sp_executesql @sql;
            END
            """,
            cancellationToken,
            ("@login", account));

        log.Report($"Gave {account} access to {database} (db_owner)");
    }

    /// <summary>Whether the database has a sign-in with that username.</summary>
    public static async Task<bool> ApiUserExistsAsync(
        SqlTarget target, string database, string userName, CancellationToken cancellationToken)
    {
        // No name check here, because the database name goes only into the connection string.
        await using var db = new SqlConnection(target.AdminConnectionString(database));
        await db.OpenAsync(cancellationToken);
        int count = Convert.ToInt32(
            await Scalar(db, "SELECT COUNT(*) FROM dbo.AspNetUsers WHERE UserName = @name", cancellationToken, ("@name", userName)));
        return count > 0;
    }

    /// <summary>
    /// Creates one sign-in, with its password hashed.
    /// </summary>
    public static async Task CreateApiUserAsync(
        SqlTarget target, string database, string userName, string password, CancellationToken cancellationToken)
    {
        await using var db = new SqlConnection(target.AdminConnectionString(database));
        await db.OpenAsync(cancellationToken);

        // Id and SecurityStamp are fresh GUID strings, email is null but marked confirmed, lockout
        // is off and the failed count is zero. The insert does not look for an existing UserName
        // first.
        await Execute(
            db,
            """
            INSERT dbo.AspNetUsers (Id, Email, EmailConfirmed, PasswordHash, SecurityStamp, PhoneNumber, PhoneNumberConfirmed, TwoFactorEnabled, LockoutEndDateUtc, LockoutEnabled, AccessFailedCount, UserName)
            VALUES (@id, NULL, 1, @hash, @stamp, NULL, 0, 0, NULL, 0, 0, @name)
            """,
            cancellationToken,
            ("@id", Guid.NewGuid().ToString()),
            ("@hash", IdentityPasswordHasher.Hash(password)),
            ("@stamp", Guid.NewGuid().ToString()),
            ("@name", userName));
    }

    private static void RequireValidName(string database)
    {
        if (!IsValidDatabaseName(database))
        {
            throw new ArgumentException($"'{database}' is not a database name Setup accepts: use letters, digits and underscores.");
        }
    }

    /// <summary>
    /// ExecuteScalarAsync returns the first column of the first row, or null when there are no
    /// rows.
    /// </summary>
    private static async Task<object?> Scalar(
        SqlConnection connection, string sql, CancellationToken cancellationToken,
        params (string Name, object Value)[] parameters)
    {
        await using var command = Command(connection, sql, parameters);
        return await command.ExecuteScalarAsync(cancellationToken);
    }

    private static async Task Execute(
        SqlConnection connection, string sql, CancellationToken cancellationToken,
        params (string Name, object Value)[] parameters)
    {
        await using var command = Command(connection, sql, parameters);
        await command.ExecuteNonQueryAsync(cancellationToken);
    }

    private static SqlCommand Command(
        SqlConnection connection, string sql, (string Name, object Value)[] parameters)
    {
        // Every command gets a 300-second timeout instead of SqlCommand's 30-second default.
        var command = new SqlCommand(sql, connection) { CommandTimeout = 300 };
        foreach (var (name, value) in parameters)
        {
            // AddWithValue infers the SQL type from the value, so strings go as nvarchar.
            command.Parameters.AddWithValue(name, value);
        }

        return command;
    }
}
