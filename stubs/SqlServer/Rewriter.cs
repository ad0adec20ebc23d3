// SQL Server stand-in: T-SQL tokens and their rewriting into PostgreSQL statements.
using System.Globalization;
using System.Text;

namespace SqlServerStandIn;

enum K { Word, Quoted, Str, Num, Var, Op, Raw }

sealed class Tok
{
    public K K; public string T; public int Pos, End;
    public Tok(K k, string t, int pos = -1, int end = -1) { K = k; T = t; Pos = pos; End = end; }
    public bool Is(params string[] words) => K == K.Word && words.Any(w => string.Equals(T, w, StringComparison.OrdinalIgnoreCase));
    public bool IsOp(string o) => K == K.Op && T == o;
    public bool IsName => K is K.Word or K.Quoted;
    public string Up => T.ToUpperInvariant();
    public override string ToString() => T;
}

static class Lexer
{
    public static List<Tok> Lex(string s)
    {
        var l = new List<Tok>();
        int i = 0, n = s.Length;
        char At(int k) => k < n ? s[k] : '\0';
        while (i < n)
        {
            char c = s[i];
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && At(i + 1) == '-') { while (i < n && s[i] != '\n') i++; continue; }
            if (c == '/' && At(i + 1) == '*')
            {
                int depth = 0;
                do
                {
                    if (s[i] == '/' && At(i + 1) == '*') { depth++; i += 2; }
                    else if (s[i] == '*' && At(i + 1) == '/') { depth--; i += 2; }
                    else i++;
                } while (i < n && depth > 0);
                continue;
            }
            int st = i;
            if ((c == 'N' || c == 'n') && At(i + 1) == '\'') { i++; c = '\''; }
            if (c == '\'' || c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : c;
                var sb = new StringBuilder();
                i++;
                while (i < n)
                {
                    if (s[i] == close) { if (At(i + 1) == close) { sb.Append(close); i += 2; continue; } i++; break; }
                    sb.Append(s[i++]);
                }
                l.Add(new Tok(c == '\'' ? K.Str : K.Quoted, sb.ToString(), st, i));
            }
            else if (c == '@')
            {
                i++;
                if (At(i) == '@') i++;
                while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] is '_' or '#' or '$' or '@')) i++;
                l.Add(new Tok(K.Var, s[st..i], st, i));
            }
            else if (char.IsDigit(c) || (c == '.' && char.IsDigit(At(i + 1))))
            {
                if (c == '0' && (At(i + 1) == 'x' || At(i + 1) == 'X')) { i += 2; while (i < n && Uri.IsHexDigit(s[i])) i++; }
                else
                {
                    while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if ((At(i) == 'e' || At(i) == 'E') && (char.IsDigit(At(i + 1)) || ((At(i + 1) == '-' || At(i + 1) == '+') && char.IsDigit(At(i + 2)))))
                    { i += 2; while (i < n && char.IsDigit(s[i])) i++; }
                }
                l.Add(new Tok(K.Num, s[st..i], st, i));
            }
            else if (char.IsLetter(c) || c == '_' || c == '#')
            {
                while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] is '_' or '#' or '$')) i++;
                l.Add(new Tok(K.Word, s[st..i], st, i));
            }
            else
            {
                var two = s.Substring(i, Math.Min(2, n - i));
                int len = two is "<=" or ">=" or "<>" or "!=" or "!<" or "!>" or "||" or "::" or "+=" or "-=" ? 2 : 1;
                i += len;
                l.Add(new Tok(K.Op, s[st..i], st, i));
            }
        }
        return l;
    }

    public static string Emit(IEnumerable<Tok> toks)
    {
        var sb = new StringBuilder();
        Tok prev = null;
        foreach (var t in toks)
        {
            if (prev != null && !t.IsOp(".") && !prev.IsOp(".") && !(t.IsOp("(") && prev.K == K.Word && !Rewriter.Reserved.Contains(prev.T.ToLowerInvariant()))) sb.Append(' ');
            sb.Append(t.K switch
            {
                K.Word => t.T.All(ch => ch < 128 && ch != '#') ? t.T.ToLowerInvariant() : Quote(t.T),
                K.Quoted => Quote(t.T),
                K.Str => "'" + t.T.Replace("'", "''").Replace("\0", "") + "'",
                K.Num when t.T.StartsWith("0x", StringComparison.OrdinalIgnoreCase) => "'\\x" + t.T[2..] + "'::bytea",
                K.Num when t.T.StartsWith("-") => "(" + t.T + ")",
                _ => t.T,
            });
            prev = t;
        }
        return sb.ToString();
    }

    static string Quote(string name) => "\"" + name.ToLowerInvariant().Replace("\"", "\"\"") + "\"";
}

sealed class Rewritten { public string Sql; public Dictionary<string, string> Spelling = new(); public HashSet<string> Functions = new() { "case" }; public List<string> DdlNames = new(), Aliases = new(); }

static class Rewriter
{
    public static readonly HashSet<string> Reserved = new(("all and any array as asc both case cast check collate column constraint create default distinct do else end except false " +
        "fetch for foreign from grant group having in into is join leading limit not null offset on or order primary references select table then to " +
        "trailing true union unique user using when where with like ilike exists values set by between over").Split(' '));

    /// <summary>
    /// Table hints in this list are removed rather than applied: NOLOCK gives no dirty reads, and
    /// UPDLOCK, HOLDLOCK or TABLOCK take none of their extra locks, so reads run under PostgreSQL's
    /// normal isolation.
    /// </summary>
    static readonly HashSet<string> Hints = new(("nolock readuncommitted updlock rowlock holdlock tablock tablockx paglock readpast xlock nowait index forceseek serializable " +
        "repeatableread readcommitted noexpand pad_index statistics_norecompute ignore_dup_key allow_row_locks allow_page_locks fillfactor data_compression " +
        "optimize_for_sequential_key sort_in_tempdb drop_existing online").Split(' '));

    static readonly HashSet<string> ValueKeywords = new(("select where and or not like in then else when values set by is on return print having between distinct all union " +
        "case escape default exec execute top as any some exists from into join with raiserror limit offset for go use add collate ilike").Split(' '));

    // Formats of CONVERT(varchar, date, style).
    static readonly Dictionary<string, string> Styles = new()
    {
        ["100"] = "Mon DD YYYY HH12:MIAM", ["101"] = "MM/DD/YYYY", ["102"] = "YYYY.MM.DD", ["103"] = "DD/MM/YYYY", ["104"] = "DD.MM.YYYY", ["105"] = "DD-MM-YYYY",
        ["108"] = "HH24:MI:SS", ["110"] = "MM-DD-YYYY", ["111"] = "YYYY/MM/DD", ["112"] = "YYYYMMDD", ["113"] = "DD Mon YYYY HH24:MI:SS:MS", ["114"] = "HH24:MI:SS:MS",
        ["120"] = "YYYY-MM-DD HH24:MI:SS", ["121"] = "YYYY-MM-DD HH24:MI:SS.MS", ["126"] = "YYYY-MM-DD\"T\"HH24:MI:SS.MS", ["23"] = "YYYY-MM-DD", ["20"] = "YYYY-MM-DD HH24:MI:SS",
    };

    public static int Close(List<Tok> t, int open)
    {
        int d = 0;
        for (int i = open; i < t.Count; i++)
        {
            if (t[i].IsOp("(")) d++;
            else if (t[i].IsOp(")") && --d == 0) return i;
        }
        return t.Count - 1;
    }

    // Splits the tokens between an opening parenthesis and its match at their commas.
    public static List<(int from, int to)> Args(List<Tok> t, int open, int close)
    {
        var l = new List<(int, int)>();
        int d = 0, st = open + 1;
        for (int i = open + 1; i < close; i++)
        {
            if (t[i].IsOp("(")) d++;
            else if (t[i].IsOp(")")) d--;
            else if (d == 0 && t[i].IsOp(",")) { l.Add((st, i)); st = i + 1; }
        }
        if (close > open + 1) l.Add((st, close));
        return l;
    }

    // A SQL Server type name (with its arguments) at position i, as PostgreSQL's; returns how many tokens it took.
    public static string MapType(List<Tok> t, int i, out int used)
    {
        var name = t[i].T.ToLowerInvariant();
        used = 1;
        var args = new List<string>();
        if (i + 1 < t.Count && t[i + 1].IsOp("("))
        {
            int c = Close(t, i + 1);
            args = Args(t, i + 1, c).Select(a => string.Concat(t.Skip(a.from).Take(a.to - a.from).Select(x => x.T)).ToLowerInvariant()).ToList();
            used = c - i + 1;
        }
        string a = args.Count > 0 ? "(" + string.Join(",", args) + ")" : "";
        bool max = args.Contains("max");
        switch (name)
        {
            case "int": case "integer": return "integer";
            // tinyint becomes smallint, so values below 0 or above 255 are stored where SQL Server
            // would reject them.
            case "tinyint": return "smallint";
            case "bit": return "boolean";
            case "money": return "numeric(19,4)";
            case "smallmoney": return "numeric(10,4)";
            case "float": return args.Count > 0 ? "float" + a : "double precision";
            case "nvarchar": case "varchar": return max ? "text" : "varchar" + a;
            case "nchar": case "char": return "char" + a;
            case "ntext": case "text": case "xml": case "sql_variant": return "text";
            // PostgreSQL keeps every millisecond, while SQL Server's datetime rounds to steps of
            // about 3 ms (.000, .003, .007).
            case "datetime": return "timestamp(3)";
            case "smalldatetime": return "timestamp(0)";
            case "datetime2": return "timestamp";
            case "time": return "time";
            case "datetimeoffset": return "timestamptz";
            case "uniqueidentifier": return "uuid";
            case "binary": case "varbinary": case "image": case "rowversion": return "bytea";
            case "sysname": return "varchar(128)";
            default: return name + a;
        }
    }

    static void ReplaceType(List<Tok> t, int i)
    {
        if (i >= t.Count || !t[i].IsName) return;
        var pg = MapType(t, i, out int used);
        t.RemoveRange(i, used);
        t.Insert(i, new Tok(K.Raw, pg));
    }

    public static Rewritten Rewrite(List<Tok> src)
    {
        var t = new List<Tok>(src);
        var res = new Rewritten();
        bool ddl = t.Count > 1 && t[0].Is("CREATE", "ALTER");
        Prefixes(t);
        TableHints(t);
        if (ddl) Ddl(t, res);
        Functions(t);
        Top(t);
        Misc(t);
        for (int i = 0; i < t.Count; i++)
        {
            var x = t[i];
            if (x.K == K.Word && i + 1 < t.Count && t[i + 1].IsOp("(")) { res.Functions.Add(x.T.ToLowerInvariant()); continue; }
            if (!x.IsName) continue;
            var low = x.T.ToLowerInvariant();
            if (i > 0 && t[i - 1].Is("AS")) { res.Spelling[low] = x.T; res.Aliases.Add(x.T); }
            else res.Spelling.TryAdd(low, x.T);
        }
        res.Sql = Lexer.Emit(t);
        return res;
    }

    /// <summary>
    /// The database part of db.dbo.table or db..table is dropped, so the name is read in the
    /// session's current database, where SQL Server would read the named one.
    /// </summary>
    static void Prefixes(List<Tok> t)
    {
        for (int i = 0; i < t.Count; i++)
        {
            if (!t[i].IsName) continue;
            var low = t[i].T.ToLowerInvariant();
            // db.dbo.table, db..table, dbo.table
            if (i + 4 < t.Count && t[i + 1].IsOp(".") && t[i + 2].IsName && t[i + 2].T.Equals("dbo", StringComparison.OrdinalIgnoreCase) && t[i + 3].IsOp("."))
                t.RemoveRange(i, 4);
            else if (i + 3 < t.Count && t[i + 1].IsOp(".") && t[i + 2].IsOp(".") && t[i + 3].IsName && (i == 0 || !t[i - 1].IsOp(".")))
                t.RemoveRange(i, 3);
            else if (low == "dbo" && i + 1 < t.Count && t[i + 1].IsOp(".") && (i == 0 || !t[i - 1].IsOp(".")))
                t.RemoveRange(i, 2);
            if (i >= t.Count || !t[i].IsName) continue;
            low = t[i].T.ToLowerInvariant();
            if (low == "information_schema" && i + 2 < t.Count && t[i + 1].IsOp("."))
                t[i] = new Tok(K.Word, "tsql");
            else if (low == "sys" && i + 2 < t.Count && t[i + 1].IsOp(".") && t[i + 2].IsName)
            {
                t[i] = new Tok(K.Word, "tsql");
                t[i + 2] = new Tok(K.Word, "sys_" + t[i + 2].T);
            }
            else if (low == "sysobjects" && (i == 0 || !t[i - 1].IsOp(".")))
                t.InsertRange(i, new[] { new Tok(K.Word, "tsql"), new Tok(K.Op, ".") });
        }
    }

    /// <summary>
    /// OPTION (...) query hints are dropped along with the table hints, so settings such as MAXDOP
    /// or RECOMPILE have no effect.
    /// </summary>
    static void TableHints(List<Tok> t)
    {
        for (int i = 0; i < t.Count; i++)
        {
            bool with = t[i].Is("WITH") && i + 2 < t.Count && t[i + 1].IsOp("(");
            bool bare = t[i].IsOp("(") && i > 0 && t[i - 1].IsName && i + 1 < t.Count && t[i + 1].Is("NOLOCK", "UPDLOCK", "ROWLOCK", "HOLDLOCK", "READPAST");
            if (with && t[i + 2].IsName && Hints.Contains(t[i + 2].T.ToLowerInvariant()) || bare)
            {
                int open = with ? i + 1 : i;
                t.RemoveRange(i, Close(t, open) - i + 1);
                i--;
            }
            else if (t[i].Is("OPTION") && i + 1 < t.Count && t[i + 1].IsOp("("))
                t.RemoveRange(i, Close(t, i + 1) - i + 1);
        }
    }

    static void Ddl(List<Tok> t, Rewritten res)
    {
        for (int i = 0; i < t.Count; i++)
        {
            if (t[i].Is("CLUSTERED", "NONCLUSTERED")) { t.RemoveAt(i--); continue; }
            if (t[i].Is("ON") && i + 1 < t.Count && t[i + 1].IsName && t[i + 1].T.Equals("PRIMARY", StringComparison.OrdinalIgnoreCase) && !(i + 2 < t.Count && t[i + 2].Is("KEY")))
            { t.RemoveRange(i--, 2); continue; }
            if (t[i].Is("TEXTIMAGE_ON") && i + 1 < t.Count) { t.RemoveRange(i--, 2); continue; }
            if (t[i].Is("WITH") && i + 1 < t.Count && t[i + 1].Is("CHECK", "NOCHECK")) { t.RemoveRange(i--, 2); continue; }
        }
        for (int i = 0; i < t.Count; i++)
        {
            if ((t[i].Is("KEY") && i > 0 && t[i - 1].Is("PRIMARY") || t[i].Is("UNIQUE")) && i + 1 < t.Count && t[i + 1].IsOp("("))
            {
                int c = Close(t, i + 1);
                for (int k = c - 1; k > i; k--) if (t[k].Is("ASC", "DESC")) t.RemoveAt(k);
            }
            if (t[i].Is("IDENTITY"))
            {
                // BY DEFAULT lets an INSERT give the column its own value without SET
                // IDENTITY_INSERT ON, which SQL Server refuses, and PostgreSQL does not move the
                // column's sequence past such values.
                var gen = "GENERATED BY DEFAULT AS IDENTITY";
                if (i + 1 < t.Count && t[i + 1].IsOp("("))
                {
                    int c = Close(t, i + 1);
                    var a = Args(t, i + 1, c).Select(x => string.Concat(t.Skip(x.from).Take(x.to - x.from).Select(y => y.T))).ToList();
                    if (a.Count == 2) gen += $" (START WITH {a[0]} INCREMENT BY {a[1]})";
                    t.RemoveRange(i + 1, c - i);
                }
                t[i] = new Tok(K.Raw, gen);
            }
        }
        // column definitions: CREATE TABLE name ( col type ... , ... )
        if (t[1].Is("TABLE") && t[0].Is("CREATE"))
        {
            int open = t.FindIndex(x => x.IsOp("("));
            if (open < 0) return;
            int close = Close(t, open);
            foreach (var (from, to) in Args(t, open, close).AsEnumerable().Reverse())
                if (t[from].IsName && !t[from].Is("CONSTRAINT", "PRIMARY", "UNIQUE", "FOREIGN", "CHECK", "INDEX") && from + 1 < t.Count && !t[from + 1].Is("AS"))
                {
                    res.DdlNames.Add(t[from].T);
                    // a case-insensitive collation (..._CI_...) makes the column citext: SQL Server compares it without case
                    int col = t.FindIndex(from, to - from, x => x.Is("COLLATE"));
                    bool ci = col > 0 && col + 1 < to && t[col + 1].Up.Contains("_CI");
                    if (ci) t.RemoveRange(col, 2);
                    ReplaceType(t, from + 1);
                    if (ci) t[from + 1] = new Tok(K.Raw, "citext");
                }
        }
        // ALTER TABLE t ADD col type [, col type] / ALTER COLUMN col type [NOT NULL]
        if (t[1].Is("TABLE") && t[0].Is("ALTER"))
        {
            int depth = 0;
            for (int i = 2; i < t.Count; i++)
            {
                if (t[i].IsOp("(")) depth++;
                else if (t[i].IsOp(")")) depth--;
                if (depth > 0) continue;
                bool add = t[i].Is("ADD") || (t[i].IsOp(",") && t.Take(i).Any(x => x.Is("ADD")) && !(i + 1 < t.Count && t[i + 1].Is("ADD")));
                if (add && i + 2 < t.Count && t[i + 1].IsName && !t[i + 1].Is("CONSTRAINT", "PRIMARY", "UNIQUE", "FOREIGN", "CHECK", "COLUMN"))
                {
                    if (t[i].IsOp(",")) t.Insert(++i, new Tok(K.Word, "ADD"));
                    res.DdlNames.Add(t[i + 1].T);
                    ReplaceType(t, i + 2);
                }
                else if (t[i].Is("COLUMN") && i > 0 && t[i - 1].Is("ALTER") && i + 2 < t.Count)
                {
                    var col = t[i + 1];
                    ReplaceType(t, i + 2);
                    t.Insert(i + 2, new Tok(K.Word, "TYPE"));
                    int k = i + 4;
                    if (k + 1 < t.Count && t[k].Is("NOT") && t[k + 1].Is("NULL"))
                    { t.RemoveRange(k, 2); t.InsertRange(k, new[] { new Tok(K.Op, ","), new Tok(K.Word, "ALTER"), new Tok(K.Word, "COLUMN"), col, new Tok(K.Raw, "SET NOT NULL") }); }
                    else if (k < t.Count && t[k].Is("NULL"))
                    { t.RemoveAt(k); t.InsertRange(k, new[] { new Tok(K.Op, ","), new Tok(K.Word, "ALTER"), new Tok(K.Word, "COLUMN"), col, new Tok(K.Raw, "DROP NOT NULL") }); }
                }
            }
        }
    }

    static bool IsNumber(List<Tok> t, int from, int to) =>
        (to - from == 1 && t[from].K == K.Num && !t[from].T.StartsWith("0x")) || (to - from == 2 && t[from].IsOp("-") && t[from + 1].K == K.Num);

    static void Functions(List<Tok> t)
    {
        for (int i = 0; i + 1 < t.Count; i++)
        {
            if (t[i].K != K.Word || !t[i + 1].IsOp("(")) continue;
            var f = t[i].T.ToLowerInvariant();
            if (i > 0 && t[i - 1].IsOp(".")) continue;
            int close = Close(t, i + 1);
            switch (f)
            {
                case "isnull":
                case "coalesce":
                    t[i] = new Tok(K.Word, "coalesce");
                    // a number in second place takes the first argument's type, as ISNULL converts it
                    foreach (var (from, to) in Args(t, i + 1, close).Skip(1).Reverse())
                        if (IsNumber(t, from, to))
                        {
                            var num = string.Concat(t.Skip(from).Take(to - from).Select(x => x.T));
                            t.RemoveRange(from, to - from);
                            t.Insert(from, new Tok(K.Str, num));
                        }
                    break;
                // length counts the trailing spaces of a varchar, while SQL Server's LEN leaves
                // them out, so 'ab ' gives 3 here and 2 there.
                case "len": t[i] = new Tok(K.Word, "length"); break;
                case "datalength": t[i] = new Tok(K.Word, "octet_length"); break;
                case "char": case "nchar": t[i] = new Tok(K.Word, "chr"); break;
                case "count":
                    if (close + 1 < t.Count && t[close + 1].Is("OVER")) break;
                    t.InsertRange(close + 1, AsType("integer"));
                    t.InsertRange(i, new[] { new Tok(K.Word, "CAST"), new Tok(K.Op, "(") });
                    i += 2;
                    break;
                case "cast":
                    {
                        int d = 0;
                        for (int k = i + 2; k < close; k++)
                        {
                            if (t[k].IsOp("(")) d++;
                            else if (t[k].IsOp(")")) d--;
                            else if (d == 0 && t[k].Is("AS")) { ReplaceType(t, k + 1); break; }
                        }
                        break;
                    }
                case "convert":
                    {
                        var a = Args(t, i + 1, close);
                        if (a.Count < 2) break;
                        var type = MapType(t, a[0].from, out _);
                        var expr = t.GetRange(a[1].from, a[1].to - a[1].from);
                        string style = a.Count > 2 ? string.Concat(t.Skip(a[2].from).Take(a[2].to - a[2].from).Select(x => x.T)) : null;
                        var repl = new List<Tok>();
                        // A style not in Styles, or any style when the target is not a string
                        // type, is ignored and the value goes through a plain CAST, so
                        // CONVERT(datetime, '31/12/2020', 103) reads the text by the session's
                        // DateStyle, not by style 103.
                        if (style != null && (type.StartsWith("varchar") || type.StartsWith("char") || type == "text") && Styles.TryGetValue(style, out var fmt))
                        {
                            repl.Add(new Tok(K.Word, "to_char")); repl.Add(new Tok(K.Op, "("));
                            repl.AddRange(expr);
                            repl.Add(new Tok(K.Op, ","));
                            repl.Add(new Tok(K.Str, fmt));
                            repl.Add(new Tok(K.Op, ")"));
                        }
                        else
                        {
                            repl.Add(new Tok(K.Word, "CAST")); repl.Add(new Tok(K.Op, "("));
                            repl.AddRange(expr);
                            repl.AddRange(AsType(type));
                        }
                        t.RemoveRange(i, close - i + 1);
                        t.InsertRange(i, repl);
                        i--;
                        break;
                    }
            }
        }
    }

    // SELECT [DISTINCT] TOP n ... becomes SELECT [DISTINCT] ... LIMIT n at the end of that query level.
    static void Top(List<Tok> t)
    {
        for (int i = 0; i < t.Count; i++)
        {
            if (!t[i].Is("TOP") || i == 0 || !(t[i - 1].Is("SELECT", "DISTINCT", "ALL"))) continue;
            int end = i + 2;
            List<Tok> n;
            if (t[i + 1].IsOp("(")) { int c = Close(t, i + 1); n = t.GetRange(i + 1, c - i); end = c + 1; }
            else n = new List<Tok> { t[i + 1] };
            // With PERCENT no LIMIT is added, so every row comes back, where SQL Server returns
            // only that percentage of the rows.
            bool percent = end < t.Count && t[end].Is("PERCENT");
            if (percent) end++;
            // WITH TIES is dropped: exactly n rows come back, without the further rows that tie
            // with the last one on ORDER BY.
            if (end + 1 < t.Count && t[end].Is("WITH") && t[end + 1].Is("TIES")) end += 2;
            int d = 0, k = end;
            for (; k < t.Count; k++)
            {
                if (t[k].IsOp("(")) d++;
                else if (t[k].IsOp(")") && --d < 0) break;
                else if (d == 0 && t[k].IsOp(";")) break;
            }
            if (!percent) { t.Insert(k, new Tok(K.Word, "LIMIT")); t.InsertRange(k + 1, n); }
            t.RemoveRange(i, end - i);
            i--;
        }
    }

    static void Misc(List<Tok> t)
    {
        if (t.Count > 1 && t[0].Is("INSERT") && !t[1].Is("INTO")) t.Insert(1, new Tok(K.Word, "INTO"));
        if (t.Count > 1 && t[0].Is("DELETE") && !t[1].Is("FROM")) t.Insert(1, new Tok(K.Word, "FROM"));
        // SQL Server drops a table that a view reads (the view fails later); PostgreSQL needs CASCADE for that
        if (t.Count > 2 && t[0].Is("DROP") && t[1].Is("TABLE", "VIEW")) t.Add(new Tok(K.Word, "CASCADE"));
        for (int i = 0; i < t.Count; i++)
        {
            // Every LIKE becomes ILIKE, so matches ignore case even on a column whose collation is
            // case-sensitive in SQL Server.
            if (t[i].Is("LIKE")) t[i] = new Tok(K.Word, "ILIKE");
            // 'alias' after a value is a column alias
            else if (t[i].K == K.Str && i > 0 && (t[i - 1].Is("AS") ||
                     (t[i - 1].K is K.Word or K.Quoted or K.Num && !(t[i - 1].K == K.Word && ValueKeywords.Contains(t[i - 1].T.ToLowerInvariant()))) ||
                     t[i - 1].IsOp(")")) && !(i + 1 < t.Count && t[i + 1].IsOp(".")))
                t[i] = new Tok(K.Quoted, t[i].T);
        }
    }

    // "AS type )", closing a CAST whose type is already PostgreSQL's.
    public static Tok[] AsType(string type) => new[] { new Tok(K.Word, "AS"), new Tok(K.Raw, type), new Tok(K.Op, ")") };

    public static Tok Literal(object v)
    {
        var inv = CultureInfo.InvariantCulture;
        return v switch
        {
            null or DBNull => new Tok(K.Word, "NULL"),
            string s => new Tok(K.Str, s),
            char c => new Tok(K.Str, c.ToString()),
            bool b => new Tok(K.Num, b ? "1" : "0"),
            double d => new Tok(K.Num, d.ToString("R", inv)),
            float f => new Tok(K.Num, f.ToString("R", inv)),
            DateTime dt => new Tok(K.Raw, "TIMESTAMP '" + dt.ToString("yyyy-MM-dd HH:mm:ss.ffffff", inv) + "'"),
            DateTimeOffset o => new Tok(K.Raw, "TIMESTAMPTZ '" + o.ToString("yyyy-MM-dd HH:mm:ss.ffffffzzz", inv) + "'"),
            TimeSpan ts => new Tok(K.Raw, "TIME '" + ts.ToString(@"hh\:mm\:ss\.ffffff", inv) + "'"),
            byte[] bin => new Tok(K.Raw, "'\\x" + Convert.ToHexString(bin) + "'::bytea"),
            Guid g => new Tok(K.Str, g.ToString()),
            IConvertible n => new Tok(K.Num, Convert.ToString(n, inv)),
            _ => new Tok(K.Str, v.ToString()),
        };
    }
}
