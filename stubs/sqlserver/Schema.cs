// Stand-in for SQL Server: DDL (CREATE TABLE/INDEX/VIEW/PROCEDURE, DROP, ALTER) turned into SQLite, and the catalog.
namespace SqlServerStub;

public sealed class Proc
{
    public string Name;
    public List<(string name, string type, List<Tok> def, bool output)> Params = new();
    public List<Stmt> Body;
}

public static class Schema
{
    /// <summary>SQL Server type -> the declared type written into SQLite (it keeps the affinity right and tells the result type back).</summary>
    public static (string decl, string collate) MapType(string type, List<string> args)
    {
        // A float(n) always maps to float whatever n is, while SQL Server makes float(1) to
        // float(24) a four-byte real.
        var (decl, collate) = type.ToLowerInvariant() switch
        {
            "int" or "bigint" or "smallint" or "tinyint" or "bit" => (type.ToLowerInvariant(), (string)null),
            "decimal" or "numeric" => ($"decreal_{(args.Count > 0 ? args[0] : "18")}_{(args.Count > 1 ? args[1] : "0")}", null),
            "money" => ("decreal_19_4", null),
            "smallmoney" => ("decreal_10_4", null),
            "float" or "double" => ("float", null),
            "real" => ("real", null),
            "datetime" or "datetime2" or "smalldatetime" or "date" or "datetimeoffset" => ("datetime", "DT"),
            "varbinary" or "binary" or "image" or "timestamp" or "rowversion" => ("varbinary", null),
            "uniqueidentifier" => ("uniqueidentifier", "CI"),
            _ => ("nvarchar", "CI"), // char, varchar, nchar, nvarchar, text, ntext, sysname, xml, time
        };
        // The "ss_" prefix keeps the affinity SQLite derives from the name and makes the declared type recognisable in results.
        return ("ss_" + decl, collate);
    }

    static bool IsDateDecl(string decl) => decl == "ss_datetime";

    /// <summary>CREATE TABLE name (...) -> SQLite DDL (and triggers that keep dates in one text form and decimals at their scale).</summary>
    public static List<string> CreateTable(string name, List<Node> defs, bool temp, Catalog cat, Session s)
    {
        var cols = new List<string>();
        var extra = new List<string>();
        string identity = null;
        List<string> pk = null;
        var dateCols = new List<string>();
        var decCols = new List<(string col, string scale)>();
        var colTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var item in Node.SplitComma(defs).Where(i => i.Count > 0))
        {
            int i = 0;
            if (item[0].Is("CONSTRAINT")) i = 2;
            if (item[i].Is("PRIMARY") || item[i].Is("UNIQUE"))
            {
                var group = item.Skip(i).FirstOrDefault(n => n.IsGroup);
                var names = group == null ? new List<string>() : Node.SplitComma(group.Kids).Select(p => p[0].Tok.Text).ToList();
                if (item[i].Is("PRIMARY")) pk = names; else extra.Add("UNIQUE (" + string.Join(", ", names.Select(Q)) + ")");
                continue;
            }
            // FOREIGN KEY and CHECK constraints are dropped here, so they are never enforced,
            // unlike SQL Server.
            if (item[i].Is("FOREIGN") || item[i].Is("CHECK") || item[i].Is("INDEX") || item[i].Is("PERIOD")) continue;
            // column
            string col = item[0].Tok.Text;
            // Computed columns raise an error here, while SQL Server supports them.
            if (item.Count > 1 && item[1].Is("AS")) throw new SqlError(50000, $"Computed column '{col}' is not supported by the SQL Server stand-in.");
            string type = item[1].Tok.Text;
            int k = 2;
            var targs = new List<string>();
            if (k < item.Count && item[k].IsGroup) { targs = Node.SplitComma(item[k].Kids).Select(p => string.Concat(p.Select(x => x.Tok?.Text))).ToList(); k++; }
            var (decl, collate) = MapType(type, targs);
            bool isIdentity = false, notNull = false, isPk = false, unique = false;
            string def = null;
            for (; k < item.Count; k++)
            {
                var n = item[k];
                // The identity seed and increment are skipped, so numbering follows SQLite's
                // autoincrement, unlike SQL Server, which honours IDENTITY(seed, increment).
                if (n.Is("IDENTITY")) { isIdentity = true; if (k + 1 < item.Count && item[k + 1].IsGroup) k++; }
                else if (n.Is("NOT") && k + 1 < item.Count && item[k + 1].Is("NULL")) { notNull = true; k++; }
                else if (n.Is("PRIMARY")) { isPk = true; k++; }
                else if (n.Is("UNIQUE")) unique = true;
                else if (n.Is("CONSTRAINT")) k++;
                else if (n.Is("COLLATE")) { k++; collate = item[k].Tok.Text.Equals("BINARY", StringComparison.OrdinalIgnoreCase) ? "BINARY" : collate; }
                else if (n.Is("DEFAULT"))
                {
                    var e = new List<Node>();
                    k++;
                    if (item[k].IsOp("-") || item[k].IsOp("+")) e.Add(item[k++]);
                    e.Add(item[k]);
                    if (item[k].Tok?.Type == T.Word && k + 1 < item.Count && item[k + 1].IsGroup) e.Add(item[++k]);
                    def = Node.Render(Translator.Expr(e));
                }
                else if (n.Is("REFERENCES") || n.Is("CHECK"))
                {
                    while (k + 1 < item.Count && (item[k + 1].IsGroup || item[k + 1].Tok?.IsName == true && !item[k + 1].Is("NOT") && !item[k + 1].Is("NULL") && !item[k + 1].Is("DEFAULT") && !item[k + 1].Is("CONSTRAINT"))) k++;
                }
            }
            colTypes[col] = decl;
            if (isIdentity)
            {
                identity = col;
                // An identity column always becomes the table's rowid key here, even where SQL
                // Server would leave it outside the primary key.
                cols.Add($"{Q(col)} integer PRIMARY KEY AUTOINCREMENT");
                continue;
            }
            if (isPk) pk = new List<string> { col };
            if (IsDateDecl(decl)) dateCols.Add(col);
            if (decl.StartsWith("ss_decreal_")) decCols.Add((col, decl.Substring(decl.LastIndexOf('_') + 1)));
            var sb = new System.Text.StringBuilder($"{Q(col)} {decl}");
            if (notNull) sb.Append(" NOT NULL");
            if (unique) sb.Append(" UNIQUE");
            if (def != null) sb.Append(" DEFAULT (").Append(def).Append(')');
            if (collate != null) sb.Append(" COLLATE ").Append(collate);
            cols.Add(sb.ToString());
        }
        if (pk != null && pk.Count > 0 && !(pk.Count == 1 && identity != null && pk[0].Equals(identity, StringComparison.OrdinalIgnoreCase)))
            extra.Insert(0, (identity == null ? "PRIMARY KEY (" : "UNIQUE (") + string.Join(", ", pk.Select(Q)) + ")");
        var sql = new List<string> { $"CREATE {(temp ? "TEMP " : "")}TABLE {Q(name)} ({string.Join(", ", cols.Concat(extra))})" };
        // Written values are fixed up after the write: dates (not in temp tables) to one text form, decimals rounded to the column's scale.
        var fix = (temp ? new List<string>() : dateCols).Select(c => (c, $"_dt({Q(c)})")).Concat(decCols.Select(d => (d.col, $"_dec({Q(d.col)}, {d.scale})"))).ToList();
        if (fix.Count > 0)
        {
            string sets = string.Join(", ", fix.Select(f => $"{Q(f.Item1)} = {f.Item2}"));
            sql.Add($"CREATE {(temp ? "TEMP " : "")}TRIGGER {Q(name + "__dti")} AFTER INSERT ON {Q(name)} BEGIN UPDATE {Q(name)} SET {sets} WHERE rowid = NEW.rowid; END");
            sql.Add($"CREATE {(temp ? "TEMP " : "")}TRIGGER {Q(name + "__dtu")} AFTER UPDATE OF {string.Join(", ", fix.Select(f => Q(f.Item1)))} ON {Q(name)} BEGIN UPDATE {Q(name)} SET {sets} WHERE rowid = NEW.rowid; END");
        }
        cat.AddTable(name, colTypes, identity != null, temp ? s : null);
        return sql;
    }

    public static string Q(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

    /// <summary>CREATE PROCEDURE name @a int, @b varchar(20) = NULL [OUTPUT] AS body</summary>
    public static Proc ParseProc(List<Tok> toks)
    {
        int i = 1;
        while (i < toks.Count && !(toks[i].Is("PROC") || toks[i].Is("PROCEDURE"))) i++;
        i++;
        var p = new Proc { Name = toks[i].Text };
        i++;
        while (i + 1 < toks.Count && toks[i].IsOp(".")) { p.Name = toks[i + 1].Text; i += 2; }
        if (i < toks.Count && toks[i].Type == T.Num && i > 0 && toks[i - 1].IsOp(";")) i++;
        bool paren = i < toks.Count && toks[i].IsOp("(");
        if (paren) i++;
        while (i < toks.Count && toks[i].Type == T.Var)
        {
            string name = toks[i].Text.Substring(1);
            i++;
            if (toks[i].Is("AS")) i++;
            string type = toks[i].Text.ToLowerInvariant();
            i++;
            if (i < toks.Count && toks[i].IsOp("("))
            {
                while (!toks[i].IsOp(")")) type += toks[i++].Text;
                type += toks[i++].Text;
            }
            List<Tok> def = null;
            bool output = false;
            if (i < toks.Count && toks[i].IsOp("="))
            {
                i++;
                def = new List<Tok>();
                if (toks[i].IsOp("-")) def.Add(toks[i++]);
                def.Add(toks[i++]);
            }
            while (i < toks.Count && (toks[i].Is("OUTPUT") || toks[i].Is("OUT") || toks[i].Is("READONLY"))) { output |= !toks[i].Is("READONLY"); i++; }
            p.Params.Add((name, type, def, output));
            if (i < toks.Count && toks[i].IsOp(",")) i++;
        }
        if (paren && i < toks.Count && toks[i].IsOp(")")) i++;
        while (i < toks.Count && !toks[i].Is("AS")) i++; // WITH RECOMPILE, EXECUTE AS ...
        if (i >= toks.Count) throw new SqlError(102, $"Incorrect syntax near '{p.Name}': AS expected.");
        p.Body = Script.Parse(toks.GetRange(i + 1, toks.Count - i - 1));
        return p;
    }
}

/// <summary>Tables (declared column types, identity), views and procedures.</summary>
public sealed class Catalog
{
    public sealed class Table { public string Name; public Dictionary<string, string> Cols; public bool Identity; public Session Owner; }
    readonly Dictionary<string, Table> tables = new(StringComparer.OrdinalIgnoreCase);
    public readonly Dictionary<string, Proc> Procs = new(StringComparer.OrdinalIgnoreCase);
    public readonly HashSet<string> Views = new(StringComparer.OrdinalIgnoreCase);

    public void AddTable(string name, Dictionary<string, string> cols, bool identity, Session owner)
    {
        lock (tables) tables[name] = new Table { Name = name, Cols = cols, Identity = identity, Owner = owner };
    }
    public void Drop(string name) { lock (tables) tables.Remove(name); Views.Remove(name); Procs.Remove(name); }
    public Table Get(string name) { lock (tables) return tables.TryGetValue(name, out var t) ? t : null; }
    public List<string> TempTablesOf(Session s) { lock (tables) return tables.Values.Where(t => t.Owner == s).Select(t => t.Name).ToList(); }
    public bool Exists(string name) { lock (tables) return tables.ContainsKey(name) || Views.Contains(name) || Procs.ContainsKey(name); }
}
