// Stand-in for SQL Server: turns one T-SQL statement into SQLite SQL (tokens in, text out).
namespace SqlServerStub;

/// <summary>A token, a parenthesised group, or a CASE ... END group.</summary>
public sealed class Node
{
    public Tok Tok;
    public List<Node> Kids;     // non-null for groups
    public bool IsCase;

    public Node(Tok t) { Tok = t; }
    public Node(List<Node> kids, bool isCase = false) { Kids = kids; IsCase = isCase; }
    public bool IsGroup => Kids != null && !IsCase;
    public bool Is(string w) => Tok != null && Tok.Is(w);
    public bool IsOp(string o) => Tok != null && Tok.IsOp(o);

    public static List<Node> Build(List<Tok> toks)
    {
        int i = 0;
        var r = BuildSeq(toks, ref i, null);
        if (i < toks.Count) throw new SqlError(102, "Incorrect syntax near ')'.");
        return r;
    }

    static List<Node> BuildSeq(List<Tok> toks, ref int i, string until)
    {
        var seq = new List<Node>();
        while (i < toks.Count)
        {
            var t = toks[i];
            if (until == ")" && t.IsOp(")")) { i++; return seq; }
            if (until == "END" && t.Is("END")) { i++; return seq; }
            if (until == null && t.IsOp(")")) return seq;
            i++;
            if (t.IsOp("(")) seq.Add(new Node(BuildSeq(toks, ref i, ")")));
            else if (t.Is("CASE")) seq.Add(new Node(BuildSeq(toks, ref i, "END"), true));
            else seq.Add(new Node(t));
        }
        if (until != null) throw new SqlError(102, until == ")" ? "Incorrect syntax near '('." : "Incorrect syntax near 'CASE'.");
        return seq;
    }

    public static string Render(List<Node> seq)
    {
        var sb = new System.Text.StringBuilder();
        foreach (var n in seq) { if (sb.Length > 0) sb.Append(' '); n.RenderTo(sb); }
        return sb.ToString();
    }

    void RenderTo(System.Text.StringBuilder sb)
    {
        if (Tok != null) { sb.Append(Tok.Render()); return; }
        sb.Append(IsCase ? "CASE " : "(").Append(Render(Kids)).Append(IsCase ? " END" : ")");
    }

    public static List<List<Node>> SplitComma(List<Node> seq)
    {
        var parts = new List<List<Node>> { new() };
        foreach (var n in seq)
            if (n.IsOp(",")) parts.Add(new List<Node>()); else parts[^1].Add(n);
        return parts;
    }

    public static List<Node> JoinComma(IEnumerable<List<Node>> parts)
    {
        var r = new List<Node>();
        foreach (var p in parts) { if (r.Count > 0) r.Add(Op(",")); r.AddRange(p); }
        return r;
    }

    public static Node W(string w) => new(new Tok(T.Word, w));
    public static Node Op(string o) => new(new Tok(T.Op, o));
    public static Node Str(string s) => new(new Tok(T.Str, s));
    public static Node Call(string fn, params List<Node>[] args) => new(JoinComma(args));
}

/// <summary>What the engine needs to know about a translated statement.</summary>
public sealed class Translated
{
    public string Sql;
    public List<string> Assign;          // SELECT @a = ..., @b = ...: the variables, in column order
    public string InsertTable;           // INSERT target (identity tracking)
    public string Kind;                  // SELECT, INSERT, UPDATE, DELETE, DDL, OTHER
    public HashSet<string> Vars = new(StringComparer.OrdinalIgnoreCase);
    public List<(string decl, string qualifier, string column, string fn)> Hints;  // per result column, for expressions
    public List<(string table, string alias)> Refs;                               // the FROM clause's tables
}

public interface ITranslateContext
{
    string TempName(string hashName);            // #x -> session table name
    string TableVar(string varName);             // @t -> session table name, or null when @t is a scalar
    object SysVar(string name);                  // @@ROWCOUNT ...
}

public static class Translator
{
    static readonly HashSet<string> Hints = new(StringComparer.OrdinalIgnoreCase)
    { "NOLOCK", "READUNCOMMITTED", "UPDLOCK", "ROWLOCK", "HOLDLOCK", "READPAST", "XLOCK", "TABLOCK", "TABLOCKX",
      "PAGLOCK", "NOWAIT", "SERIALIZABLE", "REPEATABLEREAD", "READCOMMITTED", "INDEX", "FORCESEEK", "NOEXPAND" };

    static readonly HashSet<string> Boundary = new(StringComparer.OrdinalIgnoreCase)
    { "AND", "OR", "NOT", "SELECT", "FROM", "WHERE", "AS", "THEN", "ELSE", "WHEN", "BETWEEN", "IS", "IN", "LIKE",
      "ON", "JOIN", "INNER", "OUTER", "CROSS", "FULL", "GROUP", "ORDER", "BY", "HAVING", "UNION", "ALL", "EXCEPT",
      "INTERSECT", "DISTINCT", "SET", "VALUES", "INTO", "TOP", "LIMIT", "EXISTS", "ESCAPE", "DESC", "ASC", "WITH",
      "RETURNING", "COLLATE", "OVER", "PARTITION", "UPDATE", "DELETE", "INSERT", "DEFAULT", "OFFSET", "FETCH", "ROWS" };

    static readonly HashSet<string> NotAlias = new(StringComparer.OrdinalIgnoreCase)
    { "ON", "JOIN", "LEFT", "RIGHT", "INNER", "OUTER", "CROSS", "FULL", "WHERE", "GROUP", "ORDER", "HAVING", "UNION",
      "EXCEPT", "INTERSECT", "WITH", "SET", "OPTION", "AS", "FROM", "LIMIT", "APPLY", "PIVOT", "OUTPUT", "VALUES" };

    // ---------- entry point ----------

    public static Translated Statement(List<Tok> toks, ITranslateContext ctx)
    {
        var tr = new Translated();
        toks = Flat(toks, ctx, tr);
        if (toks.Count == 0) { tr.Sql = ""; tr.Kind = "OTHER"; return tr; }
        var seq = Node.Build(toks);
        string first = seq[0].Tok?.Upper ?? "";
        if (seq[0].IsGroup && StartsWithSelect(seq[0].Kids)) { seq = seq[0].Kids; first = "SELECT"; } // (select ...) as a statement
        tr.Kind = first switch { "SELECT" or "WITH" => "SELECT", "INSERT" => "INSERT", "UPDATE" => "UPDATE", "DELETE" => "DELETE", _ => "OTHER" };
        switch (first)
        {
            case "SELECT": seq = SelectStmt(seq, tr); break;
            case "INSERT": seq = InsertStmt(seq, tr); break;
            case "UPDATE": seq = UpdateStmt(seq); break;
            case "DELETE": seq = DeleteStmt(seq); break;
            case "TRUNCATE": seq = new List<Node> { Node.W("DELETE"), Node.W("FROM") }.Concat(seq.Skip(2)).ToList(); tr.Kind = "DELETE"; break;
        }
        seq = Expr(seq);
        tr.Sql = Node.Render(seq);
        return tr;
    }

    /// <summary>Translates an expression alone (IF conditions, SET values, defaults).</summary>
    public static Translated Expression(List<Tok> toks, ITranslateContext ctx)
    {
        var tr = new Translated();
        toks = Flat(toks, ctx, tr);
        tr.Sql = Node.Render(Expr(Node.Build(toks)));
        return tr;
    }

    static bool StartsWithSelect(List<Node> seq) =>
        seq.Count > 0 && (seq[0].Is("SELECT") || (seq[0].IsGroup && StartsWithSelect(seq[0].Kids)));

    // ---------- token-level pass: names, hints, system variables ----------

    public static List<Tok> Flat(List<Tok> toks, ITranslateContext ctx, Translated tr)
    {
        var r = new List<Tok>(toks.Count);
        for (int i = 0; i < toks.Count; i++)
        {
            var t = toks[i];
            Tok Next(int k) => i + k < toks.Count ? toks[i + k] : null;
            if (t.IsName && t.Text.Equals("dbo", StringComparison.OrdinalIgnoreCase) && Next(1)?.IsOp(".") == true) { i++; continue; }
            if (t.Type == T.Word && t.Text.StartsWith('#')) { r.Add(new Tok(T.QId, ctx.TempName(t.Text), t.Line)); continue; }
            if (t.Type == T.Var && t.Text.StartsWith("@@"))
            {
                string v = t.Text.ToUpperInvariant();
                if (v == "@@IDENTITY") { r.Add(new Tok(T.Word, "_ident")); r.Add(new Tok(T.Op, "(")); r.Add(new Tok(T.Op, ")")); continue; }
                object val = ctx.SysVar(v);
                r.Add(val is string s ? new Tok(T.Str, s) : new Tok(T.Num, Convert.ToString(val, System.Globalization.CultureInfo.InvariantCulture)));
                continue;
            }
            if (t.Type == T.Var)
            {
                string tv = ctx.TableVar(t.Text);
                if (tv != null) { r.Add(new Tok(T.QId, tv, t.Line)); continue; }
                tr.Vars.Add(t.Text.Substring(1));
            }
            // WITH (NOLOCK ...) and (NOLOCK) table hints
            if ((t.Is("WITH") && Next(1)?.IsOp("(") == true && Next(2) != null && Hints.Contains(Next(2).Text)) ||
                (t.IsOp("(") && Next(1) != null && Next(1).Is("NOLOCK") && Next(2)?.IsOp(")") == true))
            {
                int depth = 0, j = t.IsOp("(") ? i : i + 1;
                for (; j < toks.Count; j++)
                {
                    if (toks[j].IsOp("(")) depth++;
                    else if (toks[j].IsOp(")") && --depth == 0) break;
                }
                i = j;
                continue;
            }
            if (t.Is("COLLATE") && Next(1) != null)
            {
                r.Add(t);
                r.Add(new Tok(T.Word, Next(1).Text.Contains("_CS", StringComparison.OrdinalIgnoreCase) ? "BINARY" : "CI"));
                i++;
                continue;
            }
            if (t.Is("INFORMATION_SCHEMA") && Next(1)?.IsOp(".") == true && Next(2) != null && InfoSchema.TryGetValue(Next(2).Text, out var view))
            {
                r.AddRange(Lexer.Lex(view));
                i += 2;
                continue;
            }
            if (t.Is("CURRENT_TIMESTAMP")) { r.Add(new Tok(T.Word, "_getdate")); r.Add(new Tok(T.Op, "(")); r.Add(new Tok(T.Op, ")")); continue; }
            r.Add(t);
            // A literal compared with a computed expression or another literal has no column collation to
            // take; SQL Server compares them case-insensitively, so the literal carries the CI collation.
            if (t.Type == T.Str && r.Count >= 3 && (r[^2].IsOp("=") || r[^2].IsOp("<>") || r[^2].IsOp("!=")) && (r[^3].IsOp(")") || r[^3].Type == T.Str))
            {
                r.Add(new Tok(T.Word, "COLLATE"));
                r.Add(new Tok(T.Word, "CI"));
            }
        }
        return r;
    }

    static readonly Dictionary<string, string> InfoSchema = new(StringComparer.OrdinalIgnoreCase)
    {
        ["COLUMNS"] = "(SELECT 'dbo' AS TABLE_SCHEMA, m.name COLLATE CI AS TABLE_NAME, p.name COLLATE CI AS COLUMN_NAME, p.cid + 1 AS ORDINAL_POSITION, " +
                      "CASE WHEN p.\"notnull\" = 1 OR p.pk = 1 THEN 'NO' ELSE 'YES' END AS IS_NULLABLE, " +
                      "CASE WHEN substr(p.type, 1, 3) = 'ss_' THEN substr(p.type, 4) ELSE lower(p.type) END AS DATA_TYPE " +
                      "FROM sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type IN ('table', 'view') AND substr(m.name, 1, 7) <> 'sqlite_')",
        ["TABLES"] = "(SELECT 'dbo' AS TABLE_SCHEMA, name AS TABLE_NAME, CASE type WHEN 'view' THEN 'VIEW' ELSE 'BASE TABLE' END AS TABLE_TYPE " +
                     "FROM sqlite_master WHERE type IN ('table', 'view') AND substr(name, 1, 7) <> 'sqlite_')",
    };

    // ---------- statements ----------

    static int Find(List<Node> seq, int from, params string[] words)
    {
        for (int i = from; i < seq.Count; i++)
            foreach (var w in words) if (seq[i].Is(w)) return i;
        return -1;
    }

    static List<Node> SelectStmt(List<Node> seq, Translated tr)
    {
        if (!seq[0].Is("SELECT")) return seq; // WITH cte ...
        int p = 1;
        while (p < seq.Count && (seq[p].Is("DISTINCT") || seq[p].Is("ALL"))) p++;
        if (p < seq.Count && seq[p].Is("TOP")) { p += 2; if (p < seq.Count && seq[p].Is("PERCENT")) p++; }
        int end = Find(seq, p, "FROM", "INTO", "WHERE", "UNION", "EXCEPT", "INTERSECT", "ORDER", "GROUP", "HAVING");
        if (end < 0) end = seq.Count;
        var items = Node.SplitComma(seq.GetRange(p, end - p));
        bool assign = items.Count > 0 && items[0].Count > 1 && items[0][0].Tok?.Type == T.Var && (items[0][1].IsOp("=") || items[0][1].Tok?.Text is "+=" or "-=");
        var newItems = new List<List<Node>>();
        if (!items.Any(it => it.Count > 0 && it[^1].IsOp("*")))
        {
            tr.Hints = new();
            if (end < seq.Count && seq[end].Is("FROM"))
            {
                int fe = Find(seq, end + 1, "WHERE", "GROUP", "ORDER", "HAVING", "UNION", "EXCEPT", "INTERSECT");
                tr.Refs = TableRefs(seq.GetRange(end + 1, (fe < 0 ? seq.Count : fe) - end - 1)).Select(x => (x.table.Tok.Text, x.alias)).ToList();
            }
        }
        foreach (var item in items)
        {
            if (assign)
            {
                if (item.Count < 3 || item[0].Tok?.Type != T.Var) throw new SqlError(141, "A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.");
                string v = item[0].Tok.Text.Substring(1);
                tr.Assign ??= new List<string>();
                tr.Assign.Add(v);
                var expr = item.Skip(2).ToList();
                if (item[1].Tok.Text != "=") // @x += e
                {
                    expr = new List<Node> { item[0], Node.Op(item[1].Tok.Text.Substring(0, 1)), new Node(expr) };
                }
                newItems.Add(expr);
                continue;
            }
            newItems.Add(SelectItem(item));
            if (tr.Hints != null) tr.Hints.Add(Hint(item));
        }
        var r = seq.GetRange(0, p);
        r.AddRange(Node.JoinComma(newItems));
        var rest = seq.GetRange(end, seq.Count - end);
        if (rest.Count > 1 && rest[0].Is("INTO"))  // SELECT ... INTO t FROM ...
        {
            var target = rest[1];
            rest.RemoveRange(0, 2);
            bool temp = target.Tok.Type == T.QId && target.Tok.Text.StartsWith('#');
            var head = new List<Node> { Node.W("CREATE") };
            if (temp) head.Add(Node.W("TEMP"));
            head.Add(Node.W("TABLE"));
            head.Add(target);
            head.Add(Node.W("AS"));
            r.InsertRange(0, head);
            tr.Kind = "DDL";
        }
        r.AddRange(rest);
        return r;
    }

    /// <summary>Where an expression's SQL Server type comes from: CAST/CONVERT's type, or the column under ISNULL/COALESCE/MAX/MIN/SUM.</summary>
    static (string, string, string, string) Hint(List<Node> e)
    {
        if (e.Count >= 3 && e[^2].Is("AS")) e = e.Take(e.Count - 2).ToList();
        else if (e.Count == 3 && e[1].IsGroup && e[2].Tok?.IsName == true) e = e.Take(2).ToList();
        if (e.Count != 2 || e[0].Tok?.Type != T.Word || !e[1].IsGroup || e[1].Kids.Count == 0) return default;
        string f = e[0].Tok.Upper;
        var args = Node.SplitComma(e[1].Kids);
        List<Node> type = f == "CONVERT" ? args[0] : f == "CAST" ? e[1].Kids.Skip(e[1].Kids.FindLastIndex(x => x.Is("AS")) + 1).ToList() : null;
        if (type != null && type.Count > 0 && type[0].Tok != null)
        {
            var targs = type.Count > 1 && type[1].IsGroup ? Node.SplitComma(type[1].Kids).Select(p => p[0].Tok?.Text ?? "").ToList() : new List<string>();
            return (Schema.MapType(type[0].Tok.Text, targs).decl.Substring(3), null, null, null);
        }
        if (f is not ("ISNULL" or "COALESCE" or "MAX" or "MIN" or "SUM")) return default;
        var a = args[0];
        if (a.Count == 2 && a[0].Tok?.Type == T.Word && a[1].IsGroup && Hint(a) is var inner && inner != default)
            return f == "SUM" && inner.Item4 != "SUM" ? (inner.Item1, inner.Item2, inner.Item3, f) : inner;
        if (a.Count == 1 && a[0].Tok?.IsName == true) return (null, null, a[0].Tok.Text, f);
        if (a.Count == 3 && a[0].Tok?.IsName == true && a[1].IsOp(".") && a[2].Tok?.IsName == true) return (null, a[0].Tok.Text, a[2].Tok.Text, f);
        return default;
    }

    /// <summary>A select-list item: `name = expr` becomes `expr AS name`; an unnamed expression gets the empty name.</summary>
    static List<Node> SelectItem(List<Node> item)
    {
        if (item.Count > 2 && item[0].Tok != null && item[0].Tok.IsName && item[1].IsOp("="))
            return item.Skip(2).Append(Node.W("AS")).Append(item[0]).ToList();
        bool simple = item.Count == 1 && (item[0].Tok?.IsName == true || item[0].IsOp("*"));
        bool dotted = item.Count >= 3 && item.Count % 2 == 1 && item.Where((n, k) => k % 2 == 1).All(n => n.IsOp(".")) &&
                      item.Where((n, k) => k % 2 == 0).All(n => n.Tok != null && (n.Tok.IsName || n.IsOp("*")));
        if (simple || dotted)
        {
            // SQL Server names a column reference as it is written in the query (vm.idPacote: "idPacote"); SQLite would use the table's spelling.
            var last = item[^1];
            return last.Tok?.IsName == true && !last.Is("NULL") ? item.Append(Node.W("AS")).Append(new Node(new Tok(T.QId, last.Tok.Text))).ToList() : item;
        }
        int n = item.Count;
        bool aliased = n >= 2 && item[n - 1].Tok != null && (item[n - 1].Tok.Type is T.QId or T.Str || (item[n - 1].Tok.Type == T.Word && !Boundary.Contains(item[n - 1].Tok.Text) && !item[n - 1].Is("END") && !item[n - 1].Is("NULL")))
                       && (item[n - 2].Is("AS") || item[n - 2].Tok == null || item[n - 2].Tok.Type != T.Op || item[n - 2].IsOp(")"));
        if (aliased && item[n - 2].IsOp(".")) aliased = false;
        if (aliased)
        {
            if (item[n - 1].Tok.Type == T.Str) item[n - 1] = new Node(new Tok(T.QId, item[n - 1].Tok.Text));
            return item;
        }
        return item.Append(Node.W("AS")).Append(new Node(new Tok(T.QId, ""))).ToList();
    }

    static List<Node> InsertStmt(List<Node> seq, Translated tr)
    {
        int p = 1;
        if (p < seq.Count && seq[p].Is("INTO")) p++; else seq.Insert(p++, Node.W("INTO"));
        if (p < seq.Count && seq[p].Tok != null) tr.InsertTable = seq[p].Tok.Text;
        int o = Find(seq, p, "OUTPUT");
        if (o > 0)
        {
            int e = Find(seq, o, "VALUES", "SELECT", "DEFAULT");
            if (e < 0) e = seq.Count;
            var output = seq.GetRange(o + 1, e - o - 1);
            seq.RemoveRange(o, e - o);
            seq.Add(Node.W("RETURNING"));
            seq.AddRange(StripPseudo(output));
        }
        return seq;
    }

    static List<Node> StripPseudo(List<Node> output)
    {
        var r = new List<Node>();
        for (int i = 0; i < output.Count; i++)
        {
            if ((output[i].Is("INSERTED") || output[i].Is("DELETED")) && i + 1 < output.Count && output[i + 1].IsOp(".")) { i++; continue; }
            r.Add(output[i]);
        }
        return r;
    }

    /// <summary>Table references of a FROM clause: (name, alias).</summary>
    static List<(Node table, string alias)> TableRefs(List<Node> from)
    {
        var refs = new List<(Node, string)>();
        for (int i = 0; i < from.Count; i++)
        {
            bool start = i == 0 || from[i - 1].Is("JOIN") || from[i - 1].IsOp(",") || from[i - 1].Is("APPLY");
            if (!start || from[i].Tok == null || !from[i].Tok.IsName) continue;
            int j = i;
            while (j + 2 < from.Count && from[j + 1].IsOp(".")) j += 2;
            var name = from[j];
            string alias = name.Tok.Text;
            int k = j + 1;
            if (k < from.Count && from[k].Is("AS")) k++;
            if (k < from.Count && from[k].Tok != null && from[k].Tok.IsName && !NotAlias.Contains(from[k].Tok.Text) && !from[k].Tok.Text.Equals("LEFT", StringComparison.OrdinalIgnoreCase))
                alias = from[k].Tok.Text;
            refs.Add((name, alias));
        }
        return refs;
    }

    static List<Node> StripQualifier(List<Node> lhs) => lhs.Count >= 3 && lhs[^2].IsOp(".") ? new List<Node> { lhs[^1] } : lhs;

    static List<Node> UpdateStmt(List<Node> seq)
    {
        int set = Find(seq, 1, "SET");
        if (set < 0) throw new SqlError(102, "Incorrect syntax near 'UPDATE'.");
        var target = seq.GetRange(1, set - 1).Where(n => !n.IsOp(".")).Last();
        int from = Find(seq, set, "FROM");
        int o = Find(seq, set, "OUTPUT");
        List<Node> returning = null;
        if (o > 0)
        {
            int e = Find(seq, o, "FROM", "WHERE");
            if (e < 0) e = seq.Count;
            returning = StripPseudo(seq.GetRange(o + 1, e - o - 1));
            seq.RemoveRange(o, e - o);
            if (from > o) from -= e - o;
        }
        int where = Find(seq, from > 0 ? from : set, "WHERE");
        int setEnd = from > 0 ? from : where > 0 ? where : seq.Count;
        var assigns = Node.SplitComma(seq.GetRange(set + 1, setEnd - set - 1));
        var r = new List<Node>();
        if (from > 0)
        {
            int fromEnd = where > 0 ? where : seq.Count;
            var fromClause = seq.GetRange(from + 1, fromEnd - from - 1);
            var refs = TableRefs(fromClause);
            var match = refs.FirstOrDefault(x => x.alias.Equals(target.Tok.Text, StringComparison.OrdinalIgnoreCase));
            if (match.table == null) match = refs.FirstOrDefault(x => x.table.Tok.Text.Equals(target.Tok.Text, StringComparison.OrdinalIgnoreCase));
            if (match.table != null)
            {
                // UPDATE t SET c = v FROM (SELECT a.rowid AS __rid, v AS __v0 FROM ... WHERE ...) AS __s WHERE t.rowid = __s.__rid
                var table = match.table;
                var sub = new List<Node> { Node.W("SELECT"), new(new Tok(T.QId, match.alias)), Node.Op("."), Node.W("rowid"), Node.W("AS"), Node.W("__rid") };
                var sets = new List<List<Node>>();
                for (int i = 0; i < assigns.Count; i++)
                {
                    int eq = assigns[i].FindIndex(n => n.IsOp("="));
                    sub.Add(Node.Op(","));
                    sub.Add(new Node(assigns[i].Skip(eq + 1).ToList()));
                    sub.Add(Node.W("AS"));
                    sub.Add(Node.W("__v" + i));
                    sets.Add(StripQualifier(assigns[i].Take(eq).ToList()).Concat(new[] { Node.Op("="), Node.W("__s"), Node.Op("."), Node.W("__v" + i) }).ToList());
                }
                sub.Add(Node.W("FROM"));
                sub.AddRange(seq.GetRange(from + 1, seq.Count - from - 1));
                r.Add(Node.W("UPDATE")); r.Add(table); r.Add(Node.W("SET"));
                r.AddRange(Node.JoinComma(sets));
                r.Add(Node.W("FROM")); r.Add(new Node(sub)); r.Add(Node.W("AS")); r.Add(Node.W("__s"));
                r.Add(Node.W("WHERE")); r.Add(table); r.Add(Node.Op(".")); r.Add(Node.W("rowid")); r.Add(Node.Op("="));
                r.Add(Node.W("__s")); r.Add(Node.Op(".")); r.Add(Node.W("__rid"));
                if (returning != null) { r.Add(Node.W("RETURNING")); r.AddRange(returning); }
                return r;
            }
        }
        r.AddRange(seq.GetRange(0, set + 1));
        r.AddRange(Node.JoinComma(assigns.Select(a =>
        {
            int eq = a.FindIndex(n => n.IsOp("="));
            return eq < 0 ? a : StripQualifier(a.Take(eq).ToList()).Concat(a.Skip(eq)).ToList();
        })));
        r.AddRange(seq.GetRange(setEnd, seq.Count - setEnd));
        if (returning != null) { r.Add(Node.W("RETURNING")); r.AddRange(returning); }
        return r;
    }

    static List<Node> DeleteStmt(List<Node> seq)
    {
        int p = 1;
        // DELETE TOP is refused here, while SQL Server accepts DELETE TOP (n) and deletes at most
        // n rows.
        if (p < seq.Count && seq[p].Is("TOP")) throw new SqlError(102, "DELETE TOP is not supported by the stand-in.");
        if (p < seq.Count && seq[p].Is("FROM")) p++;
        int q = p;
        while (q + 2 < seq.Count && seq[q + 1].IsOp(".")) q += 2;
        var target = seq[q];
        int from = Find(seq, q + 1, "FROM");
        if (from < 0)
        {
            var r0 = new List<Node> { Node.W("DELETE"), Node.W("FROM") };
            r0.AddRange(seq.GetRange(p, seq.Count - p));
            return r0;
        }
        // DELETE a FROM t a JOIN ... WHERE ... -> DELETE FROM t WHERE rowid IN (SELECT a.rowid FROM ...)
        var rest = seq.GetRange(from + 1, seq.Count - from - 1);
        int w = Find(rest, 0, "WHERE");
        var refs = TableRefs(w >= 0 ? rest.GetRange(0, w) : rest);
        var match = refs.FirstOrDefault(x => x.alias.Equals(target.Tok.Text, StringComparison.OrdinalIgnoreCase));
        if (match.table == null) match = refs.FirstOrDefault(x => x.table.Tok.Text.Equals(target.Tok.Text, StringComparison.OrdinalIgnoreCase));
        var table = match.table ?? target;
        string alias = match.table != null ? match.alias : target.Tok.Text;
        var sub = new List<Node> { Node.W("SELECT"), new(new Tok(T.QId, alias)), Node.Op("."), Node.W("rowid"), Node.W("FROM") };
        sub.AddRange(rest);
        return new List<Node> { Node.W("DELETE"), Node.W("FROM"), table, Node.W("WHERE"), Node.W("rowid"), Node.W("IN"), new Node(sub) };
    }

    // ---------- expressions ----------

    /// <summary>Rewrites a sequence (and its groups): functions, TOP, and the + operator.</summary>
    public static List<Node> Expr(List<Node> seq)
    {
        var r = new List<Node>(seq.Count);
        for (int i = 0; i < seq.Count; i++)
        {
            var n = seq[i];
            if (n.Kids != null)
            {
                var inner = Expr(n.Kids);
                var kids = ForXmlPath(inner);
                r.Add(new Node(kids, n.IsCase));
                // (SELECT ... FOR XML PATH(''), TYPE).value('.', 'NVARCHAR(MAX)'): the text itself
                if (kids != inner && i + 3 < seq.Count && seq[i + 1].IsOp(".") && seq[i + 2].Is("value") && seq[i + 3].IsGroup) i += 3;
                continue;
            }
            if (n.Tok.Type == T.Word && i + 1 < seq.Count && seq[i + 1].IsGroup && !(i > 0 && seq[i - 1].IsOp(".")))
            {
                var call = Function(n.Tok.Text, seq[i + 1].Kids);
                if (call != null) { r.AddRange(call); i++; continue; }
            }
            // SQL Server refuses an empty IN () list, which SQLite would take.
            if (n.Is("IN") && i + 1 < seq.Count && seq[i + 1].IsGroup && seq[i + 1].Kids.Count == 0) throw new SqlError(102, "Incorrect syntax near ')'.");
            r.Add(n);
        }
        r = Top(r);
        return Additive(r);
    }

    static List<Node> Call(string fn, params List<Node>[] args)
    {
        var kids = new List<Node>();
        foreach (var a in args) { if (kids.Count > 0) kids.Add(Node.Op(",")); kids.AddRange(Expr(a)); }
        return new List<Node> { Node.W(fn), new Node(kids) };
    }

    static List<Node> L(Node n) => new() { n };
    static List<Node> Lit(string s) => L(Node.Str(s));

    static string TypeText(List<Node> t) => string.Concat(t.Select(x => x.Tok != null ? x.Tok.Text : "(" + string.Join(",", Node.SplitComma(x.Kids).Select(p => string.Concat(p.Select(y => y.Tok?.Text)))) + ")")).ToLowerInvariant();

    static List<Node> Function(string name, List<Node> args)
    {
        var a = Node.SplitComma(args);
        if (args.Count == 0) a.Clear();
        string part() => a[0][0].Tok.Text.ToLowerInvariant();
        switch (name.ToUpperInvariant())
        {
            case "ISNULL": return Call("ifnull", a.ToArray());
            case "GETDATE": case "SYSDATETIME": return Call("_getdate");
            case "GETUTCDATE": case "SYSUTCDATETIME": return Call("_getutcdate");
            case "NEWID": return Call("_newid");
            // IDENT_CURRENT's table argument is ignored, so it gives the same value as
            // SCOPE_IDENTITY; SQL Server returns the last identity generated for the named table
            // in any session or scope.
            case "SCOPE_IDENTITY": case "IDENT_CURRENT": return Call("_ident");
            case "CONVERT": case "TRY_CONVERT":
                return Call(name.ToUpperInvariant() == "CONVERT" ? "_convert" : "_tryconvert", Lit(TypeText(a[0])), a[1], a.Count > 2 ? a[2] : L(Node.W("NULL")));
            case "CAST": case "TRY_CAST":
                {
                    int asAt = args.FindLastIndex(x => x.Is("AS"));
                    if (asAt < 0) throw new SqlError(102, "Incorrect syntax near 'CAST'.");
                    return Call(name.ToUpperInvariant() == "CAST" ? "_convert" : "_tryconvert", Lit(TypeText(args.Skip(asAt + 1).ToList())), args.Take(asAt).ToList(), L(Node.W("NULL")));
                }
            case "DATEADD": return Call("_dateadd", Lit(part()), a[1], a[2]);
            case "DATEDIFF": return Call("_datediff", Lit(part()), a[1], a[2]);
            case "DATEPART": return Call("_datepart", Lit(part()), a[1]);
            case "DATENAME": return Call("_datename", Lit(part()), a[1]);
            case "YEAR": case "MONTH": case "DAY": return Call("_datepart", Lit(name.ToLowerInvariant()), a[0]);
            case "LEN": return Call("_len", a[0]);
            // SQLite's length counts the characters of a text value, while SQL Server's DATALENGTH
            // counts bytes, two per character for nvarchar.
            case "DATALENGTH": return Call("length", a[0]);
            case "SUBSTRING": return Call("substr", a.ToArray());
            case "CHARINDEX": return Call("_charindex", a.ToArray());
            case "LEFT": return Call("_left", a.ToArray());
            case "RIGHT": return Call("_right", a.ToArray());
            case "REPLICATE": return Call("_replicate", a.ToArray());
            case "SPACE": return Call("_replicate", Lit(" "), a[0]);
            case "STUFF": return Call("_stuff", a.ToArray());
            case "REVERSE": return Call("_reverse", a.ToArray());
            case "ISNUMERIC": return Call("_isnumeric", a.ToArray());
            case "CEILING": return Call("_ceiling", a.ToArray());
            case "FLOOR": return Call("_floor", a.ToArray());
            case "POWER": return Call("_power", a.ToArray());
            case "ROUND": return Call("_round", a.ToArray());
            case "EOMONTH": return Call("_eomonth", a.ToArray());
            case "ERROR_MESSAGE": return Call("_errmsg");
            case "ERROR_NUMBER": return Call("_errnum");
            case "OBJECT_ID": return Call("_object_id", a[0]);
            case "ASCII": return Call("unicode", a.ToArray());
            case "NCHAR": return Call("char", a.ToArray());
            case "STR": return Call("_str", a.ToArray());
            default: return UserFunctions.TryGetValue(name, out var uf) ? Inline(uf, a) : null;
        }
    }

    /// <summary>(SELECT expr FROM ... FOR XML PATH('')) -> (SELECT group_concat(expr, '') FROM ...): the rows' values joined, NULL without rows.</summary>
    static List<Node> ForXmlPath(List<Node> seq)
    {
        int f = seq.FindIndex(x => x.Is("FOR"));
        if (f < 2 || !seq[0].Is("SELECT") || f + 2 >= seq.Count || !seq[f + 1].Is("XML") || !seq[f + 2].Is("PATH")) return seq;
        int n = f + 4; // the rest (PATH(''), TYPE) is dropped
        int from = Find(seq, 1, "FROM");
        if (from < 0) from = n - 4;
        // Values are joined as they are, while SQL Server's FOR XML PATH('') escapes &, < and > as
        // XML entities unless the result is read back through TYPE and .value.
        var r = new List<Node> { seq[0], Node.W("group_concat"), new Node(seq.GetRange(1, from - 1).Append(Node.Op(",")).Append(Node.Str("")).ToList()) };
        r.AddRange(seq.GetRange(from, n - 4 - from));
        return r;
    }

    // ---------- scalar user functions: CREATE FUNCTION f (@a type, ...) RETURNS type AS BEGIN RETURN expr END ----------

    static readonly Dictionary<string, (List<string> pars, List<Tok> body)> UserFunctions = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Keeps a function whose body is a single RETURN; false for any other form.</summary>
    public static bool AddFunction(List<Tok> toks)
    {
        int i = toks.FindIndex(t => t.Is("FUNCTION")) + 1;
        string name = toks[i].Text;
        while (i + 2 < toks.Count && toks[i + 1].IsOp(".")) { i += 2; name = toks[i].Text; }
        int returns = toks.FindIndex(i, t => t.Is("RETURNS")), ret = toks.FindIndex(i, t => t.Is("RETURN")), end = toks.FindLastIndex(t => t.Is("END"));
        if (returns < 0 || ret < 0 || end < ret || toks.Skip(ret + 1).Take(end - ret - 1).Any(t => t.Is("RETURN"))) return false;
        var body = new List<Tok>();
        for (int k = ret + 1; k < end; k++)
        {
            if (toks[k].IsName && toks[k].Text.Equals("dbo", StringComparison.OrdinalIgnoreCase) && toks[k + 1].IsOp(".")) { k++; continue; }
            if (!toks[k].IsOp(";")) body.Add(toks[k]);
        }
        UserFunctions[name] = (toks.GetRange(i, returns - i).Where(t => t.Type == T.Var).Select(t => t.Text).ToList(), body);
        return true;
    }

    /// <summary>A call of a user function: its RETURN expression with each parameter replaced by the argument (arguments should name their tables).</summary>
    static List<Node> Inline((List<string> pars, List<Tok> body) f, List<List<Node>> args)
    {
        List<Node> Subst(List<Node> seq) => seq.Select(x =>
        {
            if (x.Kids != null) return new Node(Subst(x.Kids), x.IsCase);
            int k = x.Tok.Type == T.Var ? f.pars.FindIndex(p => p.Equals(x.Tok.Text, StringComparison.OrdinalIgnoreCase)) : -1;
            return k >= 0 && k < args.Count ? new Node(args[k]) : x;
        }).ToList();
        return L(new Node(Expr(Subst(Node.Build(f.body)))));
    }

    /// <summary>SELECT [DISTINCT] TOP n ... -> SELECT [DISTINCT] ... LIMIT n (at this nesting level).</summary>
    static List<Node> Top(List<Node> seq)
    {
        for (int i = 0; i < seq.Count; i++)
        {
            if (!seq[i].Is("SELECT")) continue;
            int p = i + 1;
            if (p < seq.Count && (seq[p].Is("DISTINCT") || seq[p].Is("ALL"))) p++;
            if (p + 1 >= seq.Count || !seq[p].Is("TOP")) continue;
            var count = seq[p + 1];
            int len = 2;
            bool percent = p + 2 < seq.Count && seq[p + 2].Is("PERCENT");
            if (percent) len++;
            // WITH TIES is dropped, so LIMIT cuts off rows that tie with the last one, which SQL
            // Server would return under ORDER BY.
            if (p + len + 1 < seq.Count && seq[p + len].Is("WITH") && seq[p + len + 1].Is("TIES")) len += 2;
            seq.RemoveRange(p, len);
            // TOP n PERCENT is removed without any LIMIT, so every row comes back, while SQL
            // Server returns only that percentage of the rows.
            if (percent) continue;
            int end = Find(seq, p, "UNION", "EXCEPT", "INTERSECT");
            if (end < 0) end = seq.Count;
            if (end > 0 && seq[end - 1].IsOp(";")) end--;
            seq.Insert(end, count);
            seq.Insert(end, Node.W("LIMIT"));
        }
        return seq;
    }

    // ---------- the + operator: numbers add, strings concatenate ----------

    static bool IsBoundary(Node n) =>
        n.Tok != null && ((n.Tok.Type == T.Op && n.Tok.Text is "," or "=" or "<" or ">" or "<=" or ">=" or "<>" or "!=" or ";" or "||")
                          || (n.Tok.Type == T.Word && Boundary.Contains(n.Tok.Text)));

    static List<Node> Additive(List<Node> seq)
    {
        if (!seq.Any(n => n.IsOp("+") || n.IsOp("-"))) return seq;
        var r = new List<Node>();
        int i = 0;
        while (i < seq.Count)
        {
            if (IsBoundary(seq[i])) { r.Add(seq[i++]); continue; }
            r.AddRange(AddExpr(seq, ref i));
        }
        return r;
    }

    static bool IsMulOp(Node n) => n.Tok?.Type == T.Op && n.Tok.Text is "*" or "/" or "%" or "&" or "|" or "^";

    /// <summary>Reads term (+|- term)* from seq[i] and folds it into _add/_sub calls.</summary>
    static List<Node> AddExpr(List<Node> seq, ref int i)
    {
        var acc = Term(seq, ref i);
        if (acc.Count == 0) return new List<Node> { seq[i++] };
        while (i < seq.Count && (seq[i].IsOp("+") || seq[i].IsOp("-")))
        {
            string op = seq[i].Tok.Text;
            int save = i;
            i++;
            var term = Term(seq, ref i);
            if (term.Count == 0) { i = save; break; }
            acc = new List<Node> { Node.W(op == "+" ? "_add" : "_sub"), new Node(acc.Append(Node.Op(",")).Concat(term).ToList()) };
        }
        return acc;
    }

    static List<Node> Term(List<Node> seq, ref int i)
    {
        var r = new List<Node>();
        while (true)
        {
            while (i < seq.Count && (seq[i].IsOp("-") || seq[i].IsOp("+") || seq[i].IsOp("~"))) r.Add(seq[i++]);
            if (i >= seq.Count || IsBoundary(seq[i]) || (seq[i].Tok?.Type == T.Op && !seq[i].IsOp("*"))) return r.Count > 0 && r.All(n => n.Tok?.Type == T.Op) ? new List<Node>() : r;
            // primary
            var n = seq[i++];
            r.Add(n);
            if (n.Tok != null && n.Tok.IsName)
            {
                while (i + 1 < seq.Count && seq[i].IsOp(".")) { r.Add(seq[i++]); r.Add(seq[i++]); }
                if (i < seq.Count && seq[i].IsGroup) r.Add(seq[i++]);
            }
            if (i < seq.Count && IsMulOp(seq[i])) { r.Add(seq[i++]); continue; }
            return r;
        }
    }
}
