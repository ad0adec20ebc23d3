// SQL Server stand-in: runs a T-SQL batch or procedure body statement by statement (control flow, variables, procedures).
namespace SqlServerStandIn;

sealed class Vars
{
    readonly Dictionary<string, object> values = new(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, string> types = new(StringComparer.OrdinalIgnoreCase);
    public void Declare(string name, string type) { types[name] = type; values[name] = null; }
    public void Set(string name, object v) { values[name] = v is DBNull ? null : v; types.TryAdd(name, null); }
    public string Type(string name) => types.TryGetValue(name, out var t) ? t : null;
    public object Get(string name) =>
        values.TryGetValue(name, out var v) ? v : throw new SqlError(137, $"Must declare the scalar variable \"{name}\".", 15);
}

sealed class Arg { public string Name, OutVar; public object Value; public bool Output, Default; }
sealed class Stmt { public string Kind; public List<Tok> T, Cond; public Stmt A, B; public List<Stmt> Body = new(); }
sealed class ReturnSignal : Exception { public int Value; public ReturnSignal(int v) { Value = v; } }
sealed class LoopSignal : Exception { public bool Break; public LoopSignal(bool b) { Break = b; } }

sealed class Parser
{
    readonly List<Tok> t;
    int p;
    public Parser(List<Tok> toks) { t = toks; }
    Tok At(int i) => i < t.Count ? t[i] : new Tok(K.Op, "");

    public List<Stmt> All()
    {
        var l = new List<Stmt>();
        while (p < t.Count) { var s = One(); if (s != null) l.Add(s); }
        return l;
    }

    Stmt Next()
    {
        Stmt s = null;
        while (s == null && p < t.Count) s = One();
        return s;
    }

    Stmt One()
    {
        var f = t[p];
        if (f.IsOp(";") || f.Is("GO")) { p++; return null; }
        if (f.Is("BEGIN") && At(p + 1).Is("TRY"))
        {
            p += 2;
            var a = Block();
            p += 3; // TRY BEGIN CATCH
            var b = Block();
            p++;
            return new Stmt { Kind = "try", A = a, B = b };
        }
        if (f.Is("BEGIN") && !At(p + 1).Is("TRAN", "TRANSACTION", "DISTRIBUTED")) { p++; return Block(); }
        if (f.Is("IF", "WHILE"))
        {
            int e = End(p);
            var s = new Stmt { Kind = f.Is("IF") ? "if" : "while", Cond = t.GetRange(p + 1, e - p - 1) };
            p = e;
            s.A = Next();
            while (At(p).IsOp(";")) p++;
            if (s.Kind == "if" && At(p).Is("ELSE")) { p++; s.B = Next(); }
            return s;
        }
        int st = p;
        if (f.Is("CREATE", "ALTER") && (At(p + 1).Is("PROC", "PROCEDURE", "FUNCTION", "TRIGGER", "VIEW") || At(p + 1).Is("OR") && At(p + 3).Is("PROC", "PROCEDURE", "FUNCTION", "TRIGGER", "VIEW")))
            while (p < t.Count && !t[p].Is("GO")) p++;
        else p = End(p);
        return new Stmt { Kind = "sql", T = t.GetRange(st, p - st) };
    }

    Stmt Block()
    {
        var b = new Stmt { Kind = "block" };
        while (p < t.Count && !t[p].Is("END")) { var s = One(); if (s != null) b.Body.Add(s); }
        p++;
        return b;
    }

    // Where the statement that starts at st ends: T-SQL needs no ';', so the next statement's first keyword ends it.
    int End(int st)
    {
        int d = 0, cd = 0;
        bool sawSelect = false, sawValues = false, sawMain = false;
        var first = t[st].Up;
        for (int i = st + 1; i < t.Count; i++)
        {
            var x = t[i];
            if (x.IsOp("(")) { d++; continue; }
            if (x.IsOp(")")) { d--; continue; }
            if (d > 0) continue;
            if (x.IsOp(";")) return i;
            if (x.K != K.Word) continue;
            if (x.Is("CASE")) { cd++; continue; }
            if (x.Is("END") && cd > 0) { cd--; continue; }
            if (cd > 0) continue;
            var prev = t[i - 1];
            switch (x.Up)
            {
                case "SELECT":
                    if (prev.Is("UNION", "ALL", "EXCEPT", "INTERSECT")) continue;
                    if (first == "INSERT" && !sawSelect && !sawValues) { sawSelect = true; continue; }
                    if (first == "WITH" && !sawMain) { sawMain = true; continue; }
                    if (first == "DECLARE" && prev.Is("FOR")) continue;
                    return i;
                case "VALUES": sawValues = true; continue;
                case "INSERT": case "UPDATE": case "DELETE": case "MERGE":
                    if (prev.Is("ON", "FOR", "AFTER", "OF", "INSTEAD")) continue;
                    if (first == "WITH" && !sawMain) { sawMain = true; continue; }
                    return i;
                case "SET":
                    if (first == "UPDATE" || prev.Is("DELETE", "UPDATE")) continue;
                    return i;
                case "WITH":
                    if (At(i + 1).IsName && !At(i + 1).Is("CHECK", "NOCHECK", "TIES") && (At(i + 2).Is("AS") || At(i + 2).IsOp("("))) return i;
                    continue;
                case "DROP": case "ALTER":
                    if (first == "ALTER") continue;
                    return i;
                case "IF":
                    if (prev.Is("TABLE", "VIEW", "PROCEDURE", "PROC", "FUNCTION", "INDEX", "TRIGGER", "SCHEMA", "COLUMN", "CONSTRAINT", "DATABASE", "SEQUENCE", "TYPE")) continue;
                    return i;
                case "CREATE": case "ELSE": case "WHILE": case "BEGIN": case "END": case "DECLARE": case "EXEC": case "EXECUTE": case "RETURN": case "PRINT":
                case "RAISERROR": case "THROW": case "COMMIT": case "ROLLBACK": case "TRUNCATE": case "GO": case "USE": case "GRANT": case "BREAK": case "CONTINUE": case "SAVE":
                    return i;
            }
        }
        return t.Count;
    }
}

sealed class Runner
{
    readonly Session s;
    readonly TdsWriter w;
    readonly bool inProc;
    string src;
    Vars vars;
    int DoneToken => inProc ? 0xFF : 0xFD;

    public Runner(Session session, TdsWriter writer, bool proc) { s = session; w = writer; inProc = proc; }

    public int RunText(string sql, Vars v)
    {
        src = sql;
        vars = v;
        if (Program.Trace) Console.WriteLine($"[{s.Database}] T-SQL: {sql}");
        try { foreach (var st in new Parser(Lexer.Lex(sql)).All()) Run(st); }
        catch (ReturnSignal r) { return r.Value; }
        return 0;
    }

    void Run(Stmt st)
    {
        if (st == null) return;
        switch (st.Kind)
        {
            case "block": foreach (var x in st.Body) Run(x); break;
            case "if": if (Cond(st.Cond)) Run(st.A); else Run(st.B); break;
            case "while":
                while (Cond(st.Cond))
                {
                    try { Run(st.A); }
                    catch (LoopSignal l) { if (l.Break) break; }
                }
                break;
            case "try":
                try { Run(st.A); }
                catch (SqlError e) { s.LastError = e.Number; Run(st.B); }
                break;
            default: Statement(st.T); break;
        }
    }

    static List<Tok> Select(IEnumerable<Tok> expr) => new[] { new Tok(K.Word, "SELECT") }.Concat(expr).ToList();

    bool Cond(List<Tok> cond) =>
        Convert.ToInt32(Scalar(Select(new[] { new Tok(K.Word, "CASE"), new Tok(K.Word, "WHEN") }.Concat(cond)
            .Concat(new[] { new Tok(K.Word, "THEN"), new Tok(K.Num, "1"), new Tok(K.Word, "ELSE"), new Tok(K.Num, "0"), new Tok(K.Word, "END") })))) == 1;

    object Scalar(List<Tok> toks)
    {
        var r = s.Query(Rewriter.Rewrite(Subst(toks)).Sql);
        return r.Rows.Count > 0 ? r.Rows[0][0] : null;
    }

    // The value of an expression, converted to a declared type when there is one.
    object Value(List<Tok> t, int from, int to, string type = null)
    {
        if (type == null && to - from == 1 && t[from].K == K.Str) return t[from].T;
        if (type == null && to - from == 1 && t[from].K == K.Var) return vars.Get(t[from].T);
        if (type == null && to - from == 1 && t[from].Is("NULL")) return null;
        var expr = t.GetRange(from, to - from);
        if (type == null) return Scalar(Select(expr));
        var cast = new List<Tok> { new(K.Word, "CAST"), new(K.Op, "("), new(K.Op, "(") };
        cast.AddRange(expr);
        cast.Add(new Tok(K.Op, ")"));
        cast.AddRange(Rewriter.AsType(type));
        return Scalar(Select(cast));
    }

    List<Tok> Subst(List<Tok> t)
    {
        var l = new List<Tok>(t.Count);
        foreach (var x in t)
        {
            if (x.K != K.Var) { l.Add(x); continue; }
            // @@SPID is always 51 here, while SQL Server returns the caller's own session id. Any
            // other @@ name not listed, such as @@SERVERNAME or @@FETCH_STATUS, becomes NULL here,
            // where SQL Server returns a real value.
            l.Add(x.Up switch
            {
                "@@IDENTITY" => new Tok(K.Raw, "scope_identity()"),
                "@@ROWCOUNT" => new Tok(K.Num, s.RowCount.ToString()),
                "@@TRANCOUNT" => new Tok(K.Num, s.TranCount.ToString()),
                "@@ERROR" => new Tok(K.Num, s.LastError.ToString()),
                "@@SPID" => new Tok(K.Num, "51"),
                "@@VERSION" => new Tok(K.Str, "Microsoft SQL Server stand-in on PostgreSQL"),
                var n when n.StartsWith("@@") => new Tok(K.Word, "NULL"),
                _ => Rewriter.Literal(vars.Get(x.T)),
            });
        }
        return l;
    }

    void Statement(List<Tok> t)
    {
        var f = t[0].Up;
        var f2 = t.Count > 1 ? t[1].Up : "";
        switch (f)
        {
            case "DECLARE": Declare(t); return;
            case "SET":
                if (t[1].K == K.Var)
                {
                    if (t.Count < 4 || !t[2].IsOp("=")) throw new SqlError(102, $"Incorrect syntax near '{t[1].T}'.");
                    vars.Set(t[1].T, Value(t, 3, t.Count, vars.Type(t[1].T)));
                }
                else SetOption(t);
                return;
            case "EXEC": case "EXECUTE": Exec(t); return;
            case "RETURN": throw new ReturnSignal(t.Count > 1 ? Convert.ToInt32(Value(t, 1, t.Count)) : 0);
            case "PRINT": w.Message(false, 0, 0, Convert.ToString(Value(t, 1, t.Count))); return;
            case "RAISERROR":
            case "THROW":
                {
                    var a = t[1].IsOp("(") ? Rewriter.Args(t, 1, Rewriter.Close(t, 1)) : Rewriter.Args(t.Append(new Tok(K.Op, ")")).ToList(), 0, t.Count);
                    var vals = a.Select(x => Value(t, x.from, x.to)).ToList();
                    // THROW with no arguments becomes error 50000 with an empty message in this
                    // stub. In SQL Server, a bare THROW inside a CATCH block re-raises the caught
                    // error with its own number and message.
                    if (f == "THROW") throw new SqlError(vals.Count > 0 ? Convert.ToInt32(vals[0]) : 50000, Convert.ToString(vals.ElementAtOrDefault(1)));
                    // The message text is used as written, and any arguments after severity and
                    // state are ignored. SQL Server's RAISERROR replaces printf-style markers such
                    // as %d and %s in the message with those arguments.
                    var msg = Convert.ToString(vals[0]);
                    int sev = vals.Count > 1 ? Convert.ToInt32(vals[1]) : 16;
                    if (sev > 10) throw new SqlError(50000, msg, (byte)sev);
                    w.Message(false, 50000, sev, msg);
                    return;
                }
            case "BEGIN":
                if (f2 is "TRAN" or "TRANSACTION" or "DISTRIBUTED") { s.BeginTran(w); return; }
                break;
            case "COMMIT": s.Commit(w); return;
            case "ROLLBACK":
                if (t.Count > 2 && t[2].IsName && s.Savepoints.Contains(t[2].T.ToLowerInvariant())) s.RollbackTo(t[2].T);
                else s.Rollback(w);
                return;
            case "SAVE": s.Savepoint(t[^1].T); return;
            case "BREAK": throw new LoopSignal(true);
            case "CONTINUE": throw new LoopSignal(false);
            // USE does nothing in this stub, so later statements still run against the current
            // session's database; SQL Server switches the database context.
            case "USE": return;
            case "CREATE":
            case "ALTER":
                {
                    int k = f2 == "OR" ? 3 : 1;
                    if (t[k].Is("PROC", "PROCEDURE")) { CreateProc(t, k + 1); return; }
                    if (t[k].Is("FUNCTION")) { CreateFunction(t, k + 1); return; }
                    if (f == "ALTER" && t[k].Is("VIEW")) t = new[] { new Tok(K.Word, "CREATE"), new Tok(K.Word, "OR"), new Tok(K.Word, "REPLACE") }.Concat(t.Skip(1)).ToList();
                    else if (f2 == "OR") t = new[] { new Tok(K.Word, "CREATE"), new Tok(K.Word, "OR"), new Tok(K.Word, "REPLACE") }.Concat(t.Skip(3)).ToList();
                    // ALTER TABLE ... CHECK or NOCHECK CONSTRAINT without ADD is accepted and
                    // dropped here, so the constraint's state never changes. In SQL Server the
                    // statement enables or disables that constraint.
                    if (f == "ALTER" && f2 == "TABLE" && t.Skip(2).Any(x => x.Is("CHECK", "NOCHECK")) && t.Skip(2).Any(x => x.Is("CONSTRAINT")) && !t.Any(x => x.Is("ADD"))) return;
                    break;
                }
            case "DROP":
                if (f2 == "DATABASE") { s.DropDatabase(t[^1].T, t.Count > 3 && t[2].Is("IF")); w.Done(DoneToken, 0, 0, 0); return; }
                if (f2 is "PROC" or "PROCEDURE")
                {
                    bool ifExists = t.Count > 3 && t[2].Is("IF");
                    var name = t[^1].T;
                    var r = s.Query("DELETE FROM tsql.procedures WHERE name = @n::citext", c => c.Parameters.AddWithValue("n", name));
                    if (r.Affected == 0 && !ifExists) throw new SqlError(3701, $"Cannot drop the procedure '{name}', because it does not exist or you do not have permission.", 11);
                    w.Done(DoneToken, 0, 0, 0);
                    return;
                }
                break;
            case "SELECT":
                if (SelectAssign(t)) return;
                break;
        }
        Execute(t);
    }

    void Execute(List<Tok> t)
    {
        t = Subst(t);
        if (t[0].Is("INSERT", "UPDATE") && t.Any(x => x.K == K.Str && x.T == "")) EmptyToZero(t);
        var rw = Rewriter.Rewrite(t);
        var res = s.Query(rw.Sql);
        if (rw.DdlNames.Count > 0) s.RememberNames(rw.DdlNames);
        if (t[0].Is("CREATE") && t.Take(4).Any(x => x.Is("VIEW"))) s.RememberNames(rw.Aliases);
        if (res.Names.Count > 0)
        {
            var cols = res.Names.Select((n, i) => Col.ForResult(ColumnName(n, rw), res.Types[i], res.PgTypes[i], res.Rows, i)).ToList();
            w.ColMetadata(cols);
            foreach (var row in res.Rows) w.Row(cols, row);
            s.RowCount = res.Rows.Count;
            w.Done(DoneToken, s.NoCount ? 0 : 0x10, 0xC1, res.Rows.Count);
            return;
        }
        int cmd = t[0].Up switch { "INSERT" => 0xC3, "DELETE" => 0xC4, "UPDATE" => 0xC5, _ => 0 };
        bool count = cmd != 0 && !s.NoCount && res.Affected >= 0;
        s.RowCount = Math.Max(0, res.Affected);
        w.Done(DoneToken, count ? 0x10 : 0, cmd, count ? res.Affected : 0);
    }

    // SQL Server stores '' in an integer column as 0; PostgreSQL refuses it, so INSERT ... VALUES and UPDATE ... SET give 0 there.
    void EmptyToZero(List<Tok> t)
    {
        int k = t[1].Is("INTO") ? 2 : 1;
        while (k + 2 < t.Count && t[k + 1].IsOp(".")) k += 2;
        var r = s.Query("SELECT attname::text FROM pg_attribute WHERE attrelid = to_regclass(@t) AND atttypid IN ('int2'::regtype, 'int4'::regtype, 'int8'::regtype)",
            c => c.Parameters.AddWithValue("t", "\"" + t[k].T.ToLowerInvariant().Replace("\"", "\"\"") + "\""));
        var ints = new HashSet<string>(r.Rows.Select(x => (string)x[0]));
        void Zero(int i) { if (t[i].K == K.Str && t[i].T == "") t[i] = new Tok(K.Num, "0"); }
        if (t[0].Is("UPDATE"))
        {
            for (int i = k + 3; i < t.Count; i++)
                if (t[i].IsOp("=") && t[i - 1].IsName && ints.Contains(t[i - 1].T.ToLowerInvariant()) && i + 1 < t.Count) Zero(i + 1);
            return;
        }
        if (k + 1 >= t.Count || !t[k + 1].IsOp("(")) return;
        var cols = Rewriter.Args(t, k + 1, Rewriter.Close(t, k + 1)).Select(a => t[a.from].T.ToLowerInvariant()).ToList();
        for (int i = Rewriter.Close(t, k + 1) + 1; i < t.Count; i++)
            if (t[i].IsOp("(") && (t[i - 1].Is("VALUES") || t[i - 1].IsOp(",")))
            {
                var vals = Rewriter.Args(t, i, Rewriter.Close(t, i));
                for (int j = 0; j < vals.Count && j < cols.Count; j++)
                    if (ints.Contains(cols[j]) && vals[j].to - vals[j].from == 1) Zero(vals[j].from);
                i = Rewriter.Close(t, i);
            }
    }

    // PostgreSQL gives names in lower case: give them back as the query (or the table's DDL) spelled them; unnamed expressions have none.
    string ColumnName(string pg, Rewritten rw)
    {
        if (pg == "?column?") return "";
        if (rw.Spelling.TryGetValue(pg, out var n)) return n;
        if (s.DbNames.TryGetValue(pg, out n)) return n;
        return rw.Functions.Contains(pg) ? "" : pg;
    }

    void Declare(List<Tok> t)
    {
        foreach (var (from, to) in Rewriter.Args(t.Append(new Tok(K.Op, ")")).ToList(), 0, t.Count))
        {
            int k = from + 1;
            if (k < to && t[k].Is("AS")) k++;
            if (t[k].Is("TABLE", "CURSOR")) throw new SqlError(102, $"DECLARE {t[k].T} is not supported by the stand-in.");
            var type = Rewriter.MapType(t, k, out int used);
            vars.Declare(t[from].T, type);
            k += used;
            if (k < to && t[k].IsOp("=")) vars.Set(t[from].T, Value(t, k + 1, to, type));
        }
    }

    void SetOption(List<Tok> t)
    {
        // Only NOCOUNT, DATEFORMAT, LANGUAGE and IDENTITY_INSERT take effect here. Other SET
        // options, such as XACT_ABORT or ANSI_NULLS, are silently ignored, while SQL Server
        // applies them to the session.
        switch (t[1].Up)
        {
            case "NOCOUNT": s.NoCount = t[2].Is("ON"); break;
            case "DATEFORMAT": case "LANGUAGE": s.SetDateFormat(t[2].T); break;
            case "IDENTITY_INSERT":
                if (!t[^1].Is("OFF")) break;
                // explicit ids do not move the identity sequence: set it past the highest id
                var table = "\"" + t[^2].T.ToLowerInvariant().Replace("\"", "\"\"") + "\"";
                var r = s.Query("SELECT attname::text FROM pg_attribute WHERE attrelid = to_regclass(@t) AND attidentity <> ''", c => c.Parameters.AddWithValue("t", table));
                if (r.Rows.Count == 0) break;
                var col = "\"" + ((string)r.Rows[0][0]).Replace("\"", "\"\"") + "\"";
                s.Query($"SELECT setval(pg_get_serial_sequence(@t, @c), COALESCE((SELECT MAX({col}) FROM {table}), 0) + 1, false)",
                    c => { c.Parameters.AddWithValue("t", table); c.Parameters.AddWithValue("c", (string)r.Rows[0][0]); });
                break;
        }
    }

    // SELECT @a = expr, @b = expr FROM ...: the values of the last row go into the variables.
    bool SelectAssign(List<Tok> t)
    {
        int k = 1;
        if (k < t.Count && t[k].Is("DISTINCT", "ALL")) k++;
        if (k < t.Count && t[k].Is("TOP")) k = t[k + 1].IsOp("(") ? Rewriter.Close(t, k + 1) + 1 : k + 2;
        if (!(k + 1 < t.Count && t[k].K == K.Var && t[k + 1].IsOp("="))) return false;
        var q = new List<Tok>(t);
        var targets = new List<string>();
        int d = 0;
        for (int i = k; i < q.Count; i++)
        {
            if (q[i].IsOp("(")) d++;
            else if (q[i].IsOp(")")) d--;
            else if (d == 0 && q[i].Is("FROM")) break;
            bool start = i == k || (d == 0 && q[i - 1].IsOp(","));
            if (start && q[i].K == K.Var && i + 1 < q.Count && q[i + 1].IsOp("=")) { targets.Add(q[i].T); q.RemoveRange(i, 2); }
        }
        var r = s.Query(Rewriter.Rewrite(Subst(q)).Sql);
        if (r.Rows.Count > 0)
            for (int i = 0; i < targets.Count; i++) vars.Set(targets[i], r.Rows[^1][i]);
        s.RowCount = r.Rows.Count;
        return true;
    }

    object ArgValue(List<Tok> t, int from, int to)
    {
        if (to - from == 1 && t[from].K == K.Num) return t[from].T.Contains('.') ? decimal.Parse(t[from].T, System.Globalization.CultureInfo.InvariantCulture) : long.Parse(t[from].T);
        if (to - from == 1 && t[from].K is K.Word or K.Quoted && !t[from].Is("NULL")) return t[from].T;
        return Value(t, from, to);
    }

    void Exec(List<Tok> t)
    {
        int k = 1;
        string retVar = null;
        if (t[k].K == K.Var && k + 1 < t.Count && t[k + 1].IsOp("=")) { retVar = t[k].T; k += 2; }
        if (t[k].IsOp("(") || t[k].K is K.Str or K.Var)
        {
            new Runner(s, w, inProc).RunText(Convert.ToString(Value(t, k, t.Count)), new Vars());
            return;
        }
        while (k + 2 < t.Count && t[k + 1].IsOp(".")) k += 2;
        var proc = t[k].T;
        var args = new List<Arg>();
        if (k + 1 < t.Count)
            foreach (var (from, end) in Rewriter.Args(t.Append(new Tok(K.Op, ")")).ToList(), k, t.Count))
            {
                var a = new Arg();
                int j = from, to = end;
                if (t[j].K == K.Var && j + 1 < to && t[j + 1].IsOp("=")) { a.Name = t[j].T; j += 2; }
                if (t[to - 1].Is("OUTPUT", "OUT")) { a.Output = true; to--; }
                if (to - j == 1 && t[j].K == K.Var) { a.OutVar = t[j].T; a.Value = vars.Get(a.OutVar); }
                else if (t[j].Is("DEFAULT")) a.Default = true;
                else a.Value = ArgValue(t, j, to);
                args.Add(a);
            }
        int status;
        if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            var inner = new Vars();
            // The second argument, the parameter declaration string, is skipped, so inner
            // variables keep the caller's values with no declared type. SQL Server's sp_executesql
            // declares those parameters with their types and converts each value to that type.
            foreach (var a in args.Skip(2)) inner.Set(a.Name, a.Value);
            status = new Runner(s, w, true).RunText(Convert.ToString(args[0].Value), inner);
            foreach (var a in args.Skip(2)) a.Value = inner.Get(a.Name);
        }
        else status = CallProc(proc, args);
        foreach (var a in args) if (a.Output && a.OutVar != null) vars.Set(a.OutVar, a.Value);
        if (retVar != null) vars.Set(retVar, status);
        w.B(0x79); w.I32(status);
        w.Done(0xFE, 0, 0xE0, 0);
    }

    public int CallProc(string name, List<Arg> args)
    {
        // Only the part after the last dot is looked up, so schema and database prefixes play no
        // part. SQL Server resolves the procedure inside the schema that the name gives.
        var r = s.Query("SELECT params, body FROM tsql.procedures WHERE name = @n::citext", c => c.Parameters.AddWithValue("n", name.Split('.')[^1]));
        if (r.Rows.Count == 0) throw new SqlError(2812, $"Could not find stored procedure '{name}'.");
        var pt = Lexer.Lex((string)r.Rows[0][0]);
        if (pt.Count > 0 && pt[0].IsOp("(") && Rewriter.Close(pt, 0) == pt.Count - 1) { pt.RemoveAt(pt.Count - 1); pt.RemoveAt(0); }
        var frame = new Vars();
        var outs = new List<(string, Arg)>();
        var decls = pt.Count == 0 ? new List<(int, int)>() : Rewriter.Args(pt.Prepend(new Tok(K.Op, "(")).Append(new Tok(K.Op, ")")).ToList(), 0, pt.Count + 1);
        // Arguments beyond the declared parameters are never read and raise no error; SQL Server
        // rejects such a call with a "too many arguments specified" error.
        for (int i = 0; i < decls.Count; i++)
        {
            int from = decls[i].Item1 - 1, to = decls[i].Item2 - 1, k = from + 1;
            var pname = pt[from].T;
            if (pt[k].Is("AS")) k++;
            var type = Rewriter.MapType(pt, k, out int used);
            k += used;
            bool isOut = pt.Skip(k).Take(to - k).Any(x => x.Is("OUTPUT", "OUT"));
            int defEnd = to;
            while (defEnd > k && pt[defEnd - 1].Is("OUTPUT", "OUT", "READONLY")) defEnd--;
            var arg = args.FirstOrDefault(a => string.Equals(a.Name, pname, StringComparison.OrdinalIgnoreCase))
                      ?? (i < args.Count && args[i].Name == null ? args[i] : null);
            frame.Declare(pname, type);
            if (arg != null && !arg.Default) frame.Set(pname, arg.Value);
            else if (k < defEnd && pt[k].IsOp("=")) frame.Set(pname, ArgValue(pt, k + 1, defEnd));
            else if (!isOut) throw new SqlError(201, $"Procedure or function '{name}' expects parameter '{pname}', which was not supplied.");
            if (isOut && arg != null) outs.Add((pname, arg));
        }
        int status = new Runner(s, w, true).RunText((string)r.Rows[0][1], frame);
        foreach (var (pname, arg) in outs) arg.Value = frame.Get(pname);
        return status;
    }

    // A function whose body is one RETURN (an inline table function or a scalar expression) becomes a PostgreSQL SQL function.
    void CreateFunction(List<Tok> t, int k)
    {
        while (k + 2 < t.Count && t[k + 1].IsOp(".")) k += 2;
        var name = "\"" + t[k].T.ToLowerInvariant().Replace("\"", "\"\"") + "\"";
        int close = Rewriter.Close(t, k + 1), i = close + 1;
        var pars = new List<(string name, string type)>();
        foreach (var (from, _) in Rewriter.Args(t, k + 1, close))
            pars.Add((t[from].T, Rewriter.MapType(t, t[from + 1].Is("AS") ? from + 2 : from + 1, out _)));
        bool table = t[i + 1].Is("TABLE");
        var type = table ? null : Rewriter.MapType(t, i + 1, out _);
        var body = t.Skip(t.FindIndex(i, x => x.Is("AS")) + 1).ToList();
        if (body.Count > 1 && body[0].Is("BEGIN") && body[^1].Is("END")) body = body.GetRange(1, body.Count - 2);
        if (body.Count < 2 || !body[0].Is("RETURN")) throw new SqlError(102, "The stand-in only takes functions whose body is a single RETURN.");
        body.RemoveAt(0);
        if (body[0].IsOp("(") && Rewriter.Close(body, 0) == body.Count - 1) body = body.GetRange(1, body.Count - 2);
        string With(Func<int, string> arg) => Rewriter.Rewrite(body.Select(x =>
        {
            int n = x.K == K.Var ? pars.FindIndex(p => p.name.Equals(x.T, StringComparison.OrdinalIgnoreCase)) : -1;
            return n < 0 ? x : new Tok(K.Raw, arg(n));
        }).ToList()).Sql;
        var sql = With(n => "$" + (n + 1));
        if (table)
        {
            var r = s.Query($"SELECT * FROM ({With(n => $"CAST(NULL AS {pars[n].type})")}) q LIMIT 0");
            type = "TABLE (" + string.Join(", ", r.Names.Select((c, j) => $"\"{c}\" {r.PgTypes[j]}")) + ")";
        }
        else sql = "SELECT " + sql;
        s.Query($"DROP FUNCTION IF EXISTS {name}; CREATE FUNCTION {name}({string.Join(", ", pars.Select(p => p.type))}) RETURNS {type} LANGUAGE sql STABLE AS $tsql$ {sql} $tsql$");
        w.Done(DoneToken, 0, 0, 0);
    }

    void CreateProc(List<Tok> t, int k)
    {
        while (k + 2 < t.Count && t[k + 1].IsOp(".")) k += 2;
        var name = t[k].T;
        int d = 0, asAt = -1, paramsEnd = -1;
        for (int i = k + 1; i < t.Count && asAt < 0; i++)
        {
            if (t[i].IsOp("(")) d++;
            else if (t[i].IsOp(")")) d--;
            else if (d == 0 && t[i].Is("WITH") && paramsEnd < 0) paramsEnd = i;
            else if (d == 0 && t[i].Is("AS")) asAt = i;
        }
        if (asAt < 0) throw new SqlError(102, "Incorrect syntax near the end of CREATE PROCEDURE.");
        if (paramsEnd < 0) paramsEnd = asAt;
        var ps = paramsEnd > k + 1 ? src[t[k + 1].Pos..t[paramsEnd - 1].End] : "";
        var body = src[t[asAt].End..t[^1].End];
        // Both CREATE and ALTER overwrite any stored procedure of the same name, and the body is
        // stored without being parsed. SQL Server fails CREATE PROCEDURE when the name already
        // exists and reports syntax errors at creation time.
        s.Query("INSERT INTO tsql.procedures VALUES (@n, @p, @b) ON CONFLICT (name) DO UPDATE SET params = EXCLUDED.params, body = EXCLUDED.body", c =>
        {
            c.Parameters.AddWithValue("n", name);
            c.Parameters.AddWithValue("p", ps);
            c.Parameters.AddWithValue("b", body);
        });
        w.Done(DoneToken, 0, 0, 0);
    }
}
