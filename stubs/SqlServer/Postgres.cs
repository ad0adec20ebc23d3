// SQL Server stand-in: the PostgreSQL side of a session (database, statements, transactions, errors).
using Npgsql;

namespace SqlServerStandIn;

sealed class SqlError : Exception
{
    public int Number; public byte Class;
    public SqlError(int number, string message, byte cls = 16) : base(message) { Number = number; Class = cls; }

    static readonly Dictionary<string, int> Numbers = new()
    {
        ["23505"] = 2627, ["23503"] = 547, ["23502"] = 515, ["42P01"] = 208, ["42703"] = 207, ["42601"] = 102, ["22012"] = 8134,
        ["42883"] = 195, ["42P07"] = 2714, ["22P02"] = 245, ["22007"] = 241, ["22008"] = 242, ["40P01"] = 1205, ["22001"] = 8152,
    };

    /// <summary>
    /// A PostgreSQL state missing from the table becomes number 50000, and the message is always
    /// PostgreSQL's own text, not SQL Server's wording for that error.
    /// </summary>
    public static SqlError From(PostgresException e) => new(Numbers.TryGetValue(e.SqlState, out var n) ? n : 50000, e.MessageText);
}

sealed class Result
{
    public List<string> Names = new(); public List<Type> Types = new(); public List<string> PgTypes = new();
    public List<object[]> Rows = new(); public int Affected = -1;
}

sealed partial class Session
{
    public NpgsqlConnection Pg;
    NpgsqlTransaction tx;
    public int TranCount;
    long tranId;
    public string Database, Language = "";
    public bool NoCount;
    public HashSet<string> Savepoints = new();
    public int RowCount, LastError;
    public Dictionary<string, string> DbNames;

    static readonly HashSet<string> Ready = new();
    static readonly Dictionary<string, Dictionary<string, string>> Names = new();
    static readonly object Lock = new();
    static string compat;

    static string ConnString(string db) => new NpgsqlConnectionStringBuilder
    {
        Host = Program.Setting("pg_host"), Port = int.Parse(Program.Setting("pg_port")), Username = Program.Setting("pg_user"),
        Password = Program.Setting("pg_password"), Database = db, Pooling = true, Enlist = false,
    }.ConnectionString;

    void Open(string db)
    {
        Database = db.ToLowerInvariant();
        try
        {
            Pg = new NpgsqlConnection(ConnString(Database));
            try { Pg.Open(); }
            catch (PostgresException e) when (e.SqlState == "3D000")
            {
                using (var admin = new NpgsqlConnection(ConnString("postgres")))
                {
                    admin.Open();
                    using var c = new NpgsqlCommand($"CREATE DATABASE \"{Database.Replace("\"", "\"\"")}\"", admin);
                    try { c.ExecuteNonQuery(); } catch (PostgresException x) when (x.SqlState == "42P04") { }
                }
                Pg.Open();
            }
            lock (Lock)
            {
                if (Ready.Add(Database))
                {
                    compat ??= new StreamReader(typeof(Session).Assembly.GetManifestResourceStream("SqlServerStandIn.Compat.sql")).ReadToEnd();
                    Exec(compat);
                    Pg.ReloadTypes();
                    var names = new Dictionary<string, string>();
                    using (var c = new NpgsqlCommand("SELECT lower_name, name FROM tsql.names", Pg))
                    using (var rd = c.ExecuteReader())
                        while (rd.Read()) names[rd.GetString(0)] = rd.GetString(1);
                    Names[Database] = names;
                }
                DbNames = Names[Database];
            }
            SetDateFormat(Language);
        }
        catch (PostgresException e)
        {
            Pg = null;
            throw new SqlError(4060, $"Cannot open database \"{db}\" requested by the login. {e.MessageText}", 11);
        }
        catch (NpgsqlException e)
        {
            Pg = null;
            throw new SqlError(4060, $"Cannot open database \"{db}\" requested by the login. {e.Message}", 11);
        }
    }

    // DROP DATABASE: the pooled connections to it are closed first, and its next use prepares it again.
    public void DropDatabase(string db, bool ifExists)
    {
        db = db.ToLowerInvariant();
        lock (Lock) { Ready.Remove(db); Names.Remove(db); }
        NpgsqlConnection.ClearPool(new NpgsqlConnection(ConnString(db)));
        // WITH (FORCE) ends the other sessions on that database, while SQL Server refuses to drop
        // a database that is in use.
        Query($"DROP DATABASE {(ifExists ? "IF EXISTS " : "")}\"{db.Replace("\"", "\"\"")}\" WITH (FORCE)");
    }

    public void SetDateFormat(string lang)
    {
        var l = (lang ?? "").ToLowerInvariant();
        // Only the names listed here give DMY and only "ymd" gives YMD; every other language gets
        // MDY, while SQL Server takes the order from that language's own setting.
        var style = l is "dmy" or "portuguese" or "português" or "brazilian" or "british" or "français" or "french" or "italiano" or "italian"
                    or "español" or "spanish" or "deutsch" or "german" ? "DMY" : l == "ymd" ? "YMD" : "MDY";
        Exec($"SET DateStyle = 'ISO, {style}'");
    }

    public void Exec(string sql)
    {
        using var c = new NpgsqlCommand(sql, Pg);
        c.ExecuteNonQuery();
    }

    // Remembers column names as the DDL spelled them, so that SELECT * gives them back in that case.
    public void RememberNames(List<string> names)
    {
        lock (Lock)
            foreach (var n in names)
            {
                var low = n.ToLowerInvariant();
                if (DbNames.ContainsKey(low)) continue;
                DbNames[low] = n;
                using var c = new NpgsqlCommand("INSERT INTO tsql.names VALUES (@l, @n) ON CONFLICT DO NOTHING", Pg);
                c.Parameters.AddWithValue("l", low);
                c.Parameters.AddWithValue("n", n);
                c.ExecuteNonQuery();
            }
    }

    // Runs one statement; inside a transaction a savepoint keeps a failed statement from aborting it, as on SQL Server.
    public Result Query(string sql, Action<NpgsqlCommand> prepare = null)
    {
        bool sp = tx != null;
        if (Program.Trace) Console.WriteLine($"[{Database}] {sql}");
        if (sp) Exec("SAVEPOINT tsql_statement");
        try
        {
            var res = new Result();
            using (var cmd = new NpgsqlCommand(sql, Pg))
            {
                prepare?.Invoke(cmd);
                using var r = cmd.ExecuteReader();
                for (int i = 0; i < r.FieldCount; i++)
                {
                    res.Names.Add(r.GetName(i));
                    var ft = r.GetFieldType(i);
                    res.Types.Add(ft == typeof(DateOnly) ? typeof(DateTime) : ft == typeof(TimeOnly) ? typeof(TimeSpan) : ft);
                    res.PgTypes.Add(r.GetDataTypeName(i));
                }
                while (r.Read())
                {
                    var row = new object[r.FieldCount];
                    for (int i = 0; i < row.Length; i++)
                    {
                        if (r.IsDBNull(i)) continue;
                        try
                        {
                            row[i] = r.GetValue(i) switch { DateOnly d => d.ToDateTime(TimeOnly.MinValue), TimeOnly t => t.ToTimeSpan(), var v => v };
                        }
                        catch (Exception e) when (e is OverflowException or InvalidCastException)
                        {
                            row[i] = res.Types[i] == typeof(decimal) ? (decimal)Math.Round(r.GetDouble(i), 12) : r.GetFieldValue<string>(i);
                        }
                    }
                    res.Rows.Add(row);
                }
                r.Close();
                res.Affected = r.RecordsAffected;
            }
            if (sp) Exec("RELEASE SAVEPOINT tsql_statement");
            return res;
        }
        catch (PostgresException e)
        {
            if (sp) Exec("ROLLBACK TO SAVEPOINT tsql_statement; RELEASE SAVEPOINT tsql_statement");
            LastError = SqlError.From(e).Number;
            if (Program.Trace) Console.WriteLine($"[{Database}] error {e.SqlState}: {e.MessageText}");
            throw SqlError.From(e);
        }
    }

    static byte[] Id(long id) => BitConverter.GetBytes(id);

    public void BeginTran(TdsWriter w)
    {
        if (TranCount++ > 0) return;
        tx = Pg.BeginTransaction();
        w.EnvBytes(8, Id(++tranId), Array.Empty<byte>());
    }

    public void Commit(TdsWriter w, bool all = false)
    {
        if (TranCount == 0) throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        if (--TranCount > 0 && !all) return;
        TranCount = 0;
        Savepoints.Clear();
        try { tx.Commit(); }
        catch (PostgresException e) { throw SqlError.From(e); }
        finally { tx = null; w.EnvBytes(9, Array.Empty<byte>(), Id(tranId)); }
    }

    public void Rollback(TdsWriter w)
    {
        if (TranCount == 0) throw new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        TranCount = 0;
        Savepoints.Clear();
        tx.Rollback();
        tx = null;
        w.EnvBytes(10, Array.Empty<byte>(), Id(tranId));
    }

    /// <summary>
    /// Outside a transaction this does nothing, while SQL Server's SAVE TRANSACTION raises an error
    /// there.
    /// </summary>
    public void Savepoint(string name) { if (tx != null) { tx.Save(name.ToLowerInvariant()); Savepoints.Add(name.ToLowerInvariant()); } }
    /// <summary>
    /// This also does nothing outside a transaction, while SQL Server's ROLLBACK TRANSACTION to a
    /// savepoint name fails there.
    /// </summary>
    public void RollbackTo(string name) { if (tx != null) tx.Rollback(name.ToLowerInvariant()); }

    void Reset()
    {
        if (tx != null) { try { tx.Rollback(); } catch (NpgsqlException) { } tx = null; }
        TranCount = 0;
        NoCount = false;
        prepared.Clear();
        if (Pg != null) SetDateFormat(Language);
    }
}
