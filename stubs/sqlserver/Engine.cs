// Stand-in for SQL Server: runs T-SQL batches, procedures and transactions on one shared in-memory SQLite database.
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStub;

public sealed class Session
{
    public int Id;
    public long? LastIdentity;
    public string LastError;
    public long? LastErrorNumber;
    public int TranCount;
    public byte[] TranDescriptor = new byte[8];
    public bool NoCount;
    public bool Joined;   // its transaction is a savepoint inside another session's transaction
    public readonly List<Action> Pending = new();   // its writes inside another session's transaction, not yet committed
    public long RowCount;
}

/// <summary>A result column: Kind i=int (Size 1/2/4/8), b=bit, d=decimal, f=float (Size 4/8), t=datetime, s=nvarchar, x=varbinary.</summary>
public sealed class Col
{
    public string Name;
    public char Kind;
    public int Size;
    public byte Prec, Scale;
}

public interface ISink
{
    void Result(List<Col> cols, List<object[]> rows);
    void Done(bool withCount, long rows, ushort curCmd, bool inProc);
    void ReturnStatus(int value);
    void DoneProc();
    void EnvChange(byte type, byte[] newValue, byte[] oldValue);
    void ReturnValue(string name, Col type, object value);
}

public sealed class RpcParam { public string Name; public bool Output; public object Value; public Col Type; }

public sealed class Engine
{
    readonly SqliteConnection db;
    readonly Catalog cat = new();
    readonly object gate = new();
    bool busy;
    Session owner;
    long tranCounter;
    readonly List<Session> joined = new();   // sessions whose transaction is a savepoint in the owner's
    readonly List<Action> kept = new();      // writes that other sessions committed inside the owner's transaction
    public Session Current;
    /// <summary>
    /// SQL Server waits for a lock without limit unless LOCK_TIMEOUT is set; here a wait past
    /// LockTimeoutMs fails with error 1222.
    /// </summary>
    public static int LockTimeoutMs = 15000, JoinAfterMs = 2000;

    public Engine()
    {
        db = new SqliteConnection("Data Source=:memory:");
        db.Open();
        Functions.Register(db, this);
    }

    // ---------- requests (each runs under the gate) ----------

    /// <summary>
    /// Runs one request alone. mode 0 reads (also while another session holds a transaction: it sees its
    /// uncommitted rows), 1 writes, 2 begins a transaction. A writer waits for the transaction of another
    /// session; if that session stays idle past JoinAfterMs, the write runs inside that open transaction
    /// (as on SQL Server, unrelated writes of other connections are not blocked), and a transaction begun
    /// then is a savepoint in it. Such writes are kept aside, so that if the owner rolls back they are done
    /// again: what a session committed stays. A busy owner past LockTimeoutMs fails like SQL Server's lock timeout.
    /// </summary>
    void Run(Session s, int mode, Action body)
    {
        lock (gate)
        {
            var now = DateTime.UtcNow;
            var deadline = now.AddMilliseconds(LockTimeoutMs);
            var joinAt = now.AddMilliseconds(JoinAfterMs);
            while (busy || (owner != null && owner != s && mode != 0))
            {
                now = DateTime.UtcNow;
                if (!busy && mode >= 1 && now >= joinAt)
                {
                    Console.Error.WriteLine($"warning: session {s.Id} writes inside the open transaction of session {owner.Id}, idle for {JoinAfterMs} ms");
                    break;
                }
                if (now >= deadline) throw new SqlError(1222, "Lock request time out period exceeded.");
                var until = mode >= 1 && joinAt > now && joinAt < deadline ? joinAt : deadline;
                if (Trace) Console.Error.WriteLine($"[{s.Id}] waits (busy={busy}, owner={owner?.Id})");
                Monitor.Wait(gate, until - now + TimeSpan.FromMilliseconds(1));
            }
            busy = true;
            Current = s;
        }
        try { body(); }
        finally
        {
            lock (gate)
            {
                busy = false;
                Current = null;
                Monitor.PulseAll(gate);
            }
        }
    }

    public void Batch(Session s, string sql, ISink sink, bool reset)
    {
        var stmts = Script.Parse(sql);
        bool heavy = reset && NeedsReset(s);
        Run(s, Mode(stmts, heavy), () =>
        {
            if (reset) ResetCore(s);
            var scope = new Scope(this, s);
            try { ExecList(stmts, scope, sink, 0); }
            finally { scope.Dispose(); }
        });
    }

    public void Rpc(Session s, string proc, List<RpcParam> ps, ISink sink, bool reset)
    {
        bool exsql = proc == null || proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase);
        List<Stmt> stmts = null;
        if (exsql)
        {
            if (ps.Count == 0 || ps[0].Value is not string text) throw new SqlError(8144, "Procedure or function sp_executesql has too many arguments specified.");
            stmts = Script.Parse(text);
        }
        bool heavy = reset && NeedsReset(s);
        Run(s, exsql ? Mode(stmts, heavy) : 1, () =>
        {
            if (reset) ResetCore(s);
            if (exsql)
            {
                var scope = new Scope(this, s);
                // The parameter definition list (the second argument) is never read: values go in
                // untyped and unchecked, where SQL Server declares and converts each parameter
                // from it.
                foreach (var p in ps.Skip(2)) scope.Vars[Bare(p.Name)] = (null, p.Value);
                try
                {
                    ExecList(stmts, scope, sink, 1);
                    foreach (var p in ps.Skip(2).Where(p => p.Output)) sink.ReturnValue(p.Name, p.Type, scope.Vars[Bare(p.Name)].value);
                }
                finally { scope.Dispose(); }
                sink.ReturnStatus(0);
                sink.DoneProc();
                return;
            }
            var pr = FindProc(proc);
            var args = ps.Select(p => (Bare(p.Name), p.Value, false)).ToList();
            var (ret, procScope) = CallProc(s, pr, args, sink, 1);
            foreach (var p in ps.Where(p => p.Output))
                sink.ReturnValue(p.Name, p.Type, procScope.Vars.TryGetValue(Bare(p.Name), out var v) ? v.value : null);
            procScope.Dispose();
            sink.ReturnStatus(ret);
            sink.DoneProc();
        });
    }

    public void TranRequest(Session s, int type, ISink sink, bool reset) => Run(s, type == 5 ? 2 : 1, () =>
    {
        if (Trace) Console.Error.WriteLine($"[{s.Id}] transaction request {type}");
        if (reset) ResetCore(s);
        if (type == 5) BeginTran(s, sink);
        else if (type == 7) { if (s.TranCount > 0) { s.TranCount = 1; CommitTran(s, sink); } }
        else if (type == 8) { if (s.TranCount > 0) RollbackTran(s, sink); }
        sink.Done(false, 0, 0, false);
    });

    public void Close(Session s)
    {
        try { Run(s, 1, () => ResetCore(s)); } catch (SqlError) { }
    }

    bool NeedsReset(Session s) => s.TranCount > 0 || cat.TempTablesOf(s).Count > 0;

    void ResetCore(Session s)
    {
        if (s.TranCount > 0) RollbackTran(s, new NullSink());
        foreach (var t in cat.TempTablesOf(s)) { try { Sql($"DROP TABLE IF EXISTS temp.{Schema.Q(t)}"); } catch (SqliteException) { } cat.Drop(t); }
        s.NoCount = false;
    }

    static string Bare(string name) => name == null ? null : name.StartsWith('@') ? name.Substring(1) : name;

    static int Mode(List<Stmt> stmts, bool heavyReset) =>
        !heavyReset && stmts.All(ReadOnly) ? 0 : stmts.Any(BeginsTran) ? 2 : 1;

    static bool BeginsTran(Stmt st) => st switch
    {
        TranStmt t => t.Kind == "BEGIN",
        IfStmt i => BeginsTran(i.Then) || (i.Else != null && BeginsTran(i.Else)),
        BlockStmt b => b.Body.Any(BeginsTran),
        TryStmt t => BeginsTran(t.Try) || BeginsTran(t.Catch),
        WhileStmt w => BeginsTran(w.Body),
        _ => false,
    };

    static bool ReadOnly(Stmt st) => st switch
    {
        SqlStmt q => q.Toks.Count > 0 && q.Toks[0].Is("SELECT") && !q.Toks.Any(t => t.Is("INTO")),
        DeclareStmt d => d.Vars.All(v => v.table == null),
        SetVarStmt or NoopStmt => true,
        SetOptionStmt o => !o.Toks.Any(t => t.Is("IDENTITY_INSERT")),
        IfStmt i => ReadOnly(i.Then) && (i.Else == null || ReadOnly(i.Else)),
        BlockStmt b => b.Body.All(ReadOnly),
        _ => false,
    };

    // ---------- transactions ----------

    void BeginTran(Session s, ISink sink)
    {
        if (s.TranCount == 0)
        {
            s.Joined = owner != null && owner != s;
            if (s.Joined) { Sql($"SAVEPOINT sp{s.Id}"); joined.Add(s); } // inside another session's idle transaction
            else { Sql("BEGIN"); owner = s; }
            s.TranDescriptor = BitConverter.GetBytes(Interlocked.Increment(ref tranCounter));
            sink.EnvChange(8, s.TranDescriptor, Array.Empty<byte>());
        }
        s.TranCount++;
    }

    void CommitTran(Session s, ISink sink)
    {
        if (s.TranCount == 0) throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        if (--s.TranCount > 0) return;
        if (s.Joined) { TrySql($"RELEASE sp{s.Id}"); kept.AddRange(s.Pending); joined.Remove(s); }
        else { Sql("COMMIT"); owner = null; kept.Clear(); foreach (var j in joined) j.Pending.Clear(); }
        s.Pending.Clear();
        sink.EnvChange(9, Array.Empty<byte>(), s.TranDescriptor);
    }

    void RollbackTran(Session s, ISink sink)
    {
        if (s.TranCount == 0) throw new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        s.TranCount = 0;
        var seqs = Sequences();
        if (s.Joined) { TrySql($"ROLLBACK TO sp{s.Id}"); TrySql($"RELEASE sp{s.Id}"); joined.Remove(s); }
        else { Sql("ROLLBACK"); owner = null; }
        s.Pending.Clear();
        // SQL Server never hands out an identity value twice: the counters stay where the rolled-back inserts left them
        foreach (var (name, seq) in seqs)
            Sql("INSERT INTO main.sqlite_sequence (name, seq) SELECT $n, $s WHERE NOT EXISTS (SELECT 1 FROM main.sqlite_sequence WHERE name = $n); " +
                "UPDATE main.sqlite_sequence SET seq = $s WHERE name = $n AND seq < $s", ("$n", name), ("$s", seq));
        if (!s.Joined)
        {
            // what other sessions committed inside this transaction is done again; one still inside its own gets it back
            foreach (var redo in kept) Redo(redo);
            kept.Clear();
            foreach (var j in joined.ToList())
            {
                if (owner == null) { Sql("BEGIN"); owner = j; j.Joined = false; joined.Remove(j); }
                else Sql($"SAVEPOINT sp{j.Id}");
                foreach (var redo in j.Pending) Redo(redo);
                if (!j.Joined) j.Pending.Clear();
            }
        }
        sink.EnvChange(10, Array.Empty<byte>(), s.TranDescriptor);
    }

    List<(string, long)> Sequences()
    {
        var seqs = new List<(string, long)>();
        using var cmd = db.CreateCommand();
        cmd.CommandText = "SELECT name, seq FROM main.sqlite_sequence";
        using var r = cmd.ExecuteReader();
        while (r.Read()) seqs.Add((r.GetString(0), r.GetInt64(1)));
        return seqs;
    }

    static void Redo(Action redo)
    {
        try { redo(); }
        catch (SqliteException e) { Console.Error.WriteLine("warning: a write kept from another session's rolled-back transaction failed again: " + e.Message); }
    }

    /// <summary>How to do again a write made inside another session's transaction: the rows an identity insert made, else the statement.</summary>
    Action Redoer(Translated tr, SqliteCommand cmd, long count)
    {
        if (tr.Kind == "INSERT" && cat.Get(tr.InsertTable ?? "")?.Identity == true)
        {
            long last = SQLitePCL.raw.sqlite3_last_insert_rowid(db.Handle);
            using var q = db.CreateCommand();
            q.CommandText = $"SELECT * FROM {Schema.Q(tr.InsertTable)} WHERE rowid BETWEEN {last - count + 1} AND {last}";
            using var r = q.ExecuteReader();
            var names = Enumerable.Range(0, r.FieldCount).Select(i => Schema.Q(r.GetName(i))).ToList();
            var rows = new List<(string, object)[]>();
            while (r.Read()) rows.Add(Enumerable.Range(0, r.FieldCount).Select(i => ("$c" + i, r.GetValue(i))).ToArray());
            string insert = $"INSERT INTO {Schema.Q(tr.InsertTable)} ({string.Join(", ", names)}) VALUES ({string.Join(", ", names.Select((_, i) => "$c" + i))})";
            if (rows.Count == count) return () => { foreach (var row in rows) Sql(insert, row); };
        }
        string sql = cmd.CommandText;
        var ps = cmd.Parameters.Cast<SqliteParameter>().Select(p => (p.ParameterName, p.Value)).ToArray();
        return () => Sql(sql, ps);
    }

    void TrySql(string sql) { try { Sql(sql); } catch (SqliteException) { } } // the owner's COMMIT/ROLLBACK already ended it

    void Sql(string sql, params (string name, object value)[] ps)
    {
        using var cmd = db.CreateCommand();
        cmd.CommandText = sql;
        foreach (var (name, value) in ps) cmd.Parameters.AddWithValue(name, value);
        cmd.ExecuteNonQuery();
    }

    // ---------- schema ----------

    public void LoadSchema(string dir)
    {
        var s = new Session { Id = 0 };
        var sink = new NullSink();
        foreach (var file in Directory.GetFiles(dir, "*.sql").OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal))
        {
            foreach (var (text, line) in Lexer.SplitBatches(File.ReadAllText(file)))
            {
                try
                {
                    var scope = new Scope(this, s);
                    ExecList(Script.Parse(text), scope, sink, 0);
                    scope.Dispose();
                }
                catch (Exception e) when (e is SqlError or SqliteException)
                {
                    var err = Map(e);
                    throw new Exception($"{Path.GetFileName(file)} (batch at line {line}): {err.Message}");
                }
            }
        }
    }

    public object ObjectId(string name)
    {
        if (name == null) return null;
        name = name.Replace("[", "").Replace("]", "");
        if (name.StartsWith("tempdb..", StringComparison.OrdinalIgnoreCase)) name = name.Substring(8);
        name = name.Split('.').Last();
        if (name.StartsWith('#') && !name.StartsWith("##") && Current != null) name = name + "#" + Current.Id;
        // Not the id SQL Server keeps for the object but a hash of the lowercased name, and since
        // .NET randomizes string hashes per process it changes from run to run.
        return cat.Exists(name) ? (long)(name.ToLowerInvariant().GetHashCode() & 0x7fffffff) : null;
    }

    Proc FindProc(string name)
    {
        name = name.Replace("[", "").Replace("]", "").Split('.').Last();
        return cat.Procs.TryGetValue(name, out var p) ? p : throw new SqlError(2812, $"Could not find stored procedure '{name}'.");
    }

    // ---------- statements ----------

    sealed class LoopControl : Exception { public bool Break; }

    void ExecList(List<Stmt> list, Scope sc, ISink sink, int depth)
    {
        foreach (var st in list)
        {
            if (sc.Returned) return;
            Exec(st, sc, sink, depth);
        }
    }

    void Exec(Stmt st, Scope sc, ISink sink, int depth)
    {
        var s = sc.Session;
        switch (st)
        {
            case SqlStmt q: SqlStatement(q.Toks, sc, sink, depth); break;
            case IfStmt i:
                if (EvalBool(i.Cond, sc)) Exec(i.Then, sc, sink, depth);
                else if (i.Else != null) Exec(i.Else, sc, sink, depth);
                break;
            case WhileStmt w:
                for (int n = 0; EvalBool(w.Cond, sc) && !sc.Returned; n++)
                {
                    // SQL Server puts no cap on WHILE iterations.
                    if (n > 1_000_000) throw new SqlError(50000, "WHILE loop ran more than a million times.");
                    try { Exec(w.Body, sc, sink, depth); }
                    catch (LoopControl lc) { if (lc.Break) break; }
                }
                break;
            case BlockStmt b: ExecList(b.Body, sc, sink, depth); break;
            case TryStmt t:
                try { Exec(t.Try, sc, sink, depth); }
                catch (Exception e) when (e is SqlError or SqliteException)
                {
                    var err = Map(e);
                    s.LastError = err.Message;
                    s.LastErrorNumber = err.Number;
                    Exec(t.Catch, sc, sink, depth);
                }
                break;
            case DeclareStmt d:
                foreach (var v in d.Vars)
                {
                    if (v.table != null)
                    {
                        string name = "@" + v.name + "#" + s.Id + "#" + sc.Serial;
                        var defs = Node.Build(Translator.Flat(v.table, sc, new Translated()));
                        foreach (var sql in Schema.CreateTable(name, defs[0].Kids, true, cat, s)) Sql(sql);
                        sc.TableVars[v.name] = name;
                        continue;
                    }
                    string type = Regex.IsMatch(v.type, @"^n?(var)?char$") ? v.type + "(1)" : v.type;
                    sc.Types[v.name] = type;
                    sc.Vars[v.name] = (type, v.init == null ? null : Coerce(type, Eval(v.init, sc)));
                }
                break;
            case SetVarStmt sv:
                {
                    if (!sc.Vars.TryGetValue(sv.Var, out var cur)) throw new SqlError(137, $"Must declare the scalar variable \"@{sv.Var}\".");
                    var expr = sv.Expr;
                    if (sv.Op != "=")
                        expr = new List<Tok> { new(T.Var, "@" + sv.Var), new(T.Op, sv.Op.Substring(0, 1)), new(T.Op, "(") }.Concat(expr).Append(new Tok(T.Op, ")")).ToList();
                    sc.Vars[sv.Var] = (cur.type, Coerce(cur.type, Eval(expr, sc)));
                    break;
                }
            case SetOptionStmt o:
                if (o.Toks.Count > 2 && o.Toks[1].Is("NOCOUNT")) s.NoCount = o.Toks[2].Is("ON");
                break;
            case ExecStmt e: ExecProc(e, sc, sink, depth); break;
            case ReturnStmt r:
                sc.Return = r.Expr.Count > 0 ? (int)Functions.ToNum(Eval(r.Expr, sc)) : 0;
                sc.Returned = true;
                break;
            case TranStmt t:
                if (t.Kind == "BEGIN") BeginTran(s, sink);
                else if (t.Kind == "COMMIT") CommitTran(s, sink);
                else if (t.Kind == "ROLLBACK") RollbackTran(s, sink);
                break;
            case RaiseStmt r:
                {
                    var args = SplitArgs(r.Args.Count > 0 && r.Args[0].IsOp("(") ? r.Args.Skip(1).Take(r.Args.Count - 2).ToList() : r.Args);
                    if (args.Count == 0) throw new SqlError(s.LastErrorNumber is long n ? (int)n : 50000, s.LastError ?? "Error");
                    bool isThrow = r.Args.Count > 0 && !r.Args[0].IsOp("(") && args.Count == 3;
                    var msg = Functions.Str(Eval(isThrow ? args[1] : args[0], sc));
                    int num = isThrow ? (int)Functions.ToNum(Eval(args[0], sc)) : 50000;
                    if (!isThrow && args.Count > 3)
                    {
                        var vals = args.Skip(3).Select(a => Eval(a, sc)).ToList();
                        int k = 0;
                        msg = Regex.Replace(msg, "%[sd]", m => k < vals.Count ? Functions.Str(vals[k++]) : m.Value);
                    }
                    // Severity 10 or less sends nothing here; SQL Server returns the text to the
                    // client as an informational message.
                    if (!isThrow && args.Count > 1 && Functions.ToNum(Eval(args[1], sc)) < 11) break;
                    throw new SqlError(num, msg);
                }
            case LoopCtlStmt l: throw new LoopControl { Break = l.Break };
            case NoopStmt: break;
            case CreateModuleStmt m: CreateModule(m, sc); break;
        }
    }

    static List<List<Tok>> SplitArgs(List<Tok> toks)
    {
        var parts = new List<List<Tok>>();
        if (toks.Count == 0) return parts;
        parts.Add(new List<Tok>());
        int depth = 0;
        foreach (var t in toks)
        {
            if (t.IsOp("(")) depth++;
            if (t.IsOp(")")) depth--;
            if (depth == 0 && t.IsOp(",")) parts.Add(new List<Tok>()); else parts[^1].Add(t);
        }
        return parts;
    }

    void CreateModule(CreateModuleStmt m, Scope sc)
    {
        switch (m.Kind)
        {
            case "PROCEDURE":
                var p = Schema.ParseProc(m.Toks);
                // A procedure of the same name is replaced, where SQL Server's CREATE PROCEDURE
                // fails on a name already in use.
                cat.Procs[p.Name] = p;
                break;
            case "VIEW":
                {
                    var toks = Translator.Flat(m.Toks, sc, new Translated());
                    int i = toks.FindIndex(t => t.Is("VIEW")) + 1;
                    string name = toks[i].Text;
                    while (i + 2 < toks.Count && toks[i + 1].IsOp(".")) { i += 2; name = toks[i].Text; }
                    int asAt = toks.FindIndex(i, t => t.Is("AS"));
                    string cols = "";
                    if (toks[i + 1].IsOp("(")) cols = "(" + string.Join(", ", toks.GetRange(i + 2, asAt - i - 3).Where(t => !t.IsOp(",") && !t.IsOp(")")).Select(t => Schema.Q(t.Text))) + ")";
                    var body = Translator.Statement(toks.GetRange(asAt + 1, toks.Count - asAt - 1), sc);
                    // Likewise an existing view is dropped first, where SQL Server's CREATE VIEW
                    // fails with error 2714.
                    Sql($"DROP VIEW IF EXISTS {Schema.Q(name)}");
                    Sql($"CREATE VIEW {Schema.Q(name)}{cols} AS {body.Sql}");
                    cat.Views.Add(name);
                    break;
                }
            case "FUNCTION" when Translator.AddFunction(m.Toks):
                break;
            default:
                // Other modules, and functions that AddFunction refuses, are not created at all,
                // while SQL Server would create them.
                Console.Error.WriteLine($"warning: CREATE {m.Kind} is not supported by the SQL Server stand-in; ignored.");
                break;
        }
    }

    void SqlStatement(List<Tok> toks, Scope sc, ISink sink, int depth)
    {
        string w0 = toks[0].Upper, w1 = toks.Count > 1 ? toks[1].Upper : "";
        // These have no effect: permissions, schemas, user types, statistics, sequences, users and
        // logins are neither created nor checked, while SQL Server applies them.
        if (w0 is "GRANT" or "DENY" or "REVOKE" || (w0 == "CREATE" && w1 is "SCHEMA" or "TYPE" or "STATISTICS" or "SEQUENCE" or "USER" or "LOGIN"))
            return;
        if (w0 == "CREATE" || w0 == "DROP" || w0 == "ALTER") { Ddl(toks, sc); sink.Done(false, 0, 0, depth > 0); return; }
        var tr = Translator.Statement(toks, sc);
        if (tr.Sql.Length == 0) return;
        RunSql(tr, sc, sink, depth);
    }

    void Ddl(List<Tok> raw, Scope sc)
    {
        var toks = Translator.Flat(raw, sc, new Translated());
        var seq = Node.Build(toks);
        int i = 1;
        while (i < seq.Count && (seq[i].Is("UNIQUE") || seq[i].Is("CLUSTERED") || seq[i].Is("NONCLUSTERED"))) i++;
        string what = seq[i].Tok?.Upper;
        string NameAt(ref int k)
        {
            string n = seq[k].Tok.Text;
            while (k + 2 < seq.Count && seq[k + 1].IsOp(".")) { k += 2; n = seq[k].Tok.Text; }
            k++;
            return n;
        }
        if (toks[0].Is("CREATE") && what == "TABLE")
        {
            i++;
            string name = NameAt(ref i);
            bool temp = name.StartsWith('#');
            foreach (var sql in Schema.CreateTable(name, seq[i].Kids, temp, cat, sc.Session)) Sql(sql);
        }
        else if (toks[0].Is("CREATE") && what == "INDEX")
        {
            bool unique = seq.Take(i).Any(n => n.Is("UNIQUE"));
            i++;
            string name = NameAt(ref i);
            i++; // ON
            string table = NameAt(ref i);
            var cols = Node.SplitComma(seq[i].Kids).Select(p => Schema.Q(p[0].Tok.Text) + (p.Count > 1 && p[1].Is("DESC") ? " DESC" : ""));
            bool temp = cat.Get(table)?.Owner != null;
            // With IF NOT EXISTS a second CREATE INDEX under a name in use is skipped silently;
            // SQL Server raises an error.
            Sql($"CREATE {(unique ? "UNIQUE " : "")}INDEX IF NOT EXISTS {(temp ? "temp." : "")}{Schema.Q(table + "__" + name)} ON {Schema.Q(table)} ({string.Join(", ", cols)})");
        }
        else if (toks[0].Is("DROP"))
        {
            i++;
            bool ifExists = i + 1 < seq.Count && seq[i].Is("IF") && seq[i + 1].Is("EXISTS");
            if (ifExists) i += 2;
            while (i < seq.Count)
            {
                if (seq[i].IsOp(",")) { i++; continue; }
                string name = NameAt(ref i);
                switch (what)
                {
                    case "TABLE":
                        if (!ifExists && cat.Get(name) == null) throw new SqlError(3701, $"Cannot drop the table '{name}', because it does not exist or you do not have permission.");
                        Sql($"DROP TABLE IF EXISTS {(name.StartsWith('#') ? "temp." : "")}{Schema.Q(name)}");
                        break;
                    // A missing view is no error here even without IF EXISTS; SQL Server raises
                    // 3701.
                    case "VIEW": Sql($"DROP VIEW IF EXISTS {Schema.Q(name)}"); break;
                    case "INDEX":
                        if (i + 1 < seq.Count && seq[i].Is("ON")) { i++; string t = NameAt(ref i); name = t + "__" + name; }
                        Sql($"DROP INDEX IF EXISTS {Schema.Q(name)}");
                        break;
                }
                if (what != "INDEX") cat.Drop(name);
            }
        }
        else if (toks[0].Is("ALTER") && what == "TABLE")
        {
            i++;
            string table = NameAt(ref i);
            // Only adding columns is carried out; ALTER COLUMN, DROP and constraint changes are
            // ignored with a warning, while SQL Server applies them.
            if (i < seq.Count && seq[i].Is("ADD") && !(i + 1 < seq.Count && (seq[i + 1].Is("CONSTRAINT") || seq[i + 1].Is("PRIMARY") || seq[i + 1].Is("FOREIGN") || seq[i + 1].Is("CHECK") || seq[i + 1].Is("DEFAULT"))))
            {
                foreach (var col in Node.SplitComma(seq.Skip(i + 1).ToList()))
                {
                    var targs = col.Count > 2 && col[2].IsGroup ? Node.SplitComma(col[2].Kids).Select(p => p[0].Tok.Text).ToList() : new List<string>();
                    var (decl, collate) = Schema.MapType(col[1].Tok.Text, targs);
                    int d = col.FindIndex(n => n.Is("DEFAULT"));
                    string def = d >= 0 ? " DEFAULT (" + Node.Render(Translator.Expr(col.Skip(d + 1).Take(col.Count > d + 2 && col[d + 2].IsGroup ? 2 : 1).ToList())) + ")" : "";
                    Sql($"ALTER TABLE {Schema.Q(table)} ADD COLUMN {Schema.Q(col[0].Tok.Text)} {decl}{def}{(collate != null ? " COLLATE " + collate : "")}");
                    cat.Get(table)?.Cols.TryAdd(col[0].Tok.Text, decl);
                }
            }
            else Console.Error.WriteLine($"warning: ALTER TABLE {table} {string.Join(" ", raw.Skip(3).Take(3).Select(t => t.Text))}... ignored by the SQL Server stand-in.");
        }
        else if (toks[0].Is("ALTER") && what is "DATABASE" or "AUTHORIZATION") { }
        else throw new SqlError(50000, $"{toks[0].Text} {what} is not supported by the SQL Server stand-in.");
    }

    void ExecProc(ExecStmt e, Scope sc, ISink sink, int depth)
    {
        var s = sc.Session;
        if (e.Dynamic != null)
        {
            string text = Functions.Str(Eval(e.Dynamic, sc));
            var inner = new Scope(this, s);
            try { ExecList(Script.Parse(text), inner, sink, depth); } finally { inner.Dispose(); }
            return;
        }
        if (e.Proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            var inner = new Scope(this, s);
            try
            {
                string text = Functions.Str(Eval(e.Args[0].value, sc));
                foreach (var a in e.Args.Skip(2)) inner.Vars[a.name] = (null, Eval(a.value, sc));
                ExecList(Script.Parse(text), inner, sink, depth + 1);
                foreach (var a in e.Args.Skip(2).Where(a => a.output && a.value.Count == 1 && a.value[0].Type == T.Var))
                    Assign(sc, a.value[0].Text.Substring(1), inner.Vars[a.name].value);
            }
            finally { inner.Dispose(); }
            sink.ReturnStatus(0);
            sink.DoneProc();
            return;
        }
        var p = FindProc(e.Proc);
        var args = e.Args.Select(a => (a.name, a.value.Count == 1 && a.value[0].Is("DEFAULT") ? null : Eval(a.value, sc), a.value.Count == 1 && a.value[0].Is("DEFAULT"))).ToList();
        var (ret, ps) = CallProc(s, p, args, sink, depth + 1);
        for (int i = 0; i < e.Args.Count; i++)
        {
            var a = e.Args[i];
            if (!a.output || a.value.Count != 1 || a.value[0].Type != T.Var) continue;
            string pname = a.name ?? (i < p.Params.Count ? p.Params[i].name : null);
            if (pname != null && ps.Vars.TryGetValue(pname, out var v)) Assign(sc, a.value[0].Text.Substring(1), v.value);
        }
        ps.Dispose();
        if (e.RetVar != null) Assign(sc, e.RetVar, (long)ret);
        sink.ReturnStatus(ret);
        sink.DoneProc();
    }

    void Assign(Scope sc, string name, object value)
    {
        if (!sc.Vars.TryGetValue(name, out var cur)) throw new SqlError(137, $"Must declare the scalar variable \"@{name}\".");
        sc.Vars[name] = (cur.type, Coerce(cur.type, value));
    }

    (int, Scope) CallProc(Session s, Proc p, List<(string name, object value, bool isDefault)> args, ISink sink, int depth)
    {
        if (depth > 32) throw new SqlError(217, "Maximum stored procedure nesting level exceeded (limit 32).");
        var sc = new Scope(this, s);
        var given = new Dictionary<string, (object value, bool isDefault)>(StringComparer.OrdinalIgnoreCase);
        int pos = 0;
        foreach (var a in args)
        {
            if (a.name == null || a.name.Length == 0)
            {
                if (pos >= p.Params.Count) throw new SqlError(8144, $"Procedure or function {p.Name} has too many arguments specified.");
                given[p.Params[pos++].name] = (a.value, a.isDefault);
            }
            else
            {
                if (!p.Params.Any(x => x.name.Equals(a.name, StringComparison.OrdinalIgnoreCase)))
                    throw new SqlError(8145, $"@{a.name} is not a parameter for procedure {p.Name}.");
                given[a.name] = (a.value, a.isDefault);
            }
        }
        foreach (var prm in p.Params)
        {
            object v;
            if (given.TryGetValue(prm.name, out var g) && !g.isDefault) v = g.value;
            else if (prm.def != null) v = Eval(prm.def, sc);
            else if (prm.output && given.ContainsKey(prm.name)) v = null;
            else throw new SqlError(201, $"Procedure or function '{p.Name}' expects parameter '@{prm.name}', which was not supplied.");
            sc.Types[prm.name] = prm.type;
            sc.Vars[prm.name] = (prm.type, Coerce(prm.type, v));
        }
        bool nocount = s.NoCount;
        try { ExecList(p.Body, sc, sink, depth); }
        finally { s.NoCount = nocount; }
        return (sc.Return ?? 0, sc);
    }

    static object Coerce(string type, object v)
    {
        if (v == null || v is DBNull || type == null) return v is DBNull ? null : v;
        var r = Functions.Convert(type, v, null, false);
        return r is DBNull ? null : r;
    }

    // ---------- evaluation ----------

    object Eval(List<Tok> expr, Scope sc)
    {
        if (expr.Count == 1)
        {
            var t = expr[0];
            if (t.Type == T.Str) return t.Text;
            if (t.Type == T.Num && long.TryParse(t.Text, out var l)) return l;
            if (t.Is("NULL")) return null;
            if (t.Type == T.Var && !t.Text.StartsWith("@@")) return sc.Vars.TryGetValue(t.Text.Substring(1), out var v) ? v.value : throw new SqlError(137, $"Must declare the scalar variable \"{t.Text}\".");
        }
        var toks = new List<Tok> { new(T.Word, "SELECT") };
        toks.AddRange(expr);
        var tr = Translator.Statement(toks, sc);
        using var cmd = Command(tr, sc);
        var r = cmd.ExecuteScalar();
        return r is DBNull ? null : r;
    }

    bool EvalBool(List<Tok> cond, Scope sc)
    {
        var toks = new List<Tok> { new(T.Word, "CASE"), new(T.Word, "WHEN") };
        toks.AddRange(cond);
        toks.AddRange(new[] { new Tok(T.Word, "THEN"), new Tok(T.Num, "1"), new Tok(T.Word, "ELSE"), new Tok(T.Num, "0"), new Tok(T.Word, "END") });
        return Eval(toks, sc) is long l && l == 1;
    }

    static readonly bool Trace = Environment.GetEnvironmentVariable("SQLSTUB_TRACE") == "1";

    SqliteCommand Command(Translated tr, Scope sc)
    {
        if (Trace) Console.Error.WriteLine($"[{sc.Session.Id}] {tr.Sql}");
        var cmd = db.CreateCommand();
        cmd.CommandText = tr.Sql;
        foreach (var v in tr.Vars)
        {
            if (!sc.Vars.TryGetValue(v, out var val)) { cmd.Dispose(); throw new SqlError(137, $"Must declare the scalar variable \"@{v}\"."); }
            cmd.Parameters.AddWithValue("@" + v.ToLowerInvariant(), val.value ?? DBNull.Value);
        }
        return cmd;
    }

    void RunSql(Translated tr, Scope sc, ISink sink, int depth)
    {
        var s = sc.Session;
        using var cmd = Command(tr, sc);
        using var reader = cmd.ExecuteReader();
        if (tr.Assign != null)
        {
            long n = 0;
            while (reader.Read())
            {
                n++;
                for (int i = 0; i < tr.Assign.Count; i++) Assign(sc, tr.Assign[i], reader.IsDBNull(i) ? null : reader.GetValue(i));
            }
            s.RowCount = n;
            return;
        }
        long count;
        ushort curCmd = tr.Kind switch { "SELECT" => 0xC1, "INSERT" => 0xC3, "DELETE" => 0xC4, "UPDATE" => 0xC5, _ => 0 };
        if (reader.FieldCount > 0)
        {
            var (cols, rows) = ReadResult(reader, HintDecls(tr));
            sink.Result(cols, rows);
            count = rows.Count;
            reader.Close();
            if (tr.Kind != "SELECT") count = reader.RecordsAffected;
        }
        else
        {
            reader.Close();
            count = Math.Max(0, reader.RecordsAffected);
        }
        if (tr.Kind == "INSERT" && count > 0 && cat.Get(tr.InsertTable ?? "")?.Identity == true)
            s.LastIdentity = SQLitePCL.raw.sqlite3_last_insert_rowid(db.Handle);
        if (owner != null && owner != s && count > 0 && tr.Kind is "INSERT" or "UPDATE" or "DELETE")
        {
            var redo = Redoer(tr, cmd, count);
            if (s.TranCount > 0) s.Pending.Add(redo); else kept.Add(redo);
        }
        s.RowCount = count;
        sink.Done(curCmd != 0 && !s.NoCount, count, curCmd, depth > 0);
    }

    // ---------- result typing ----------

    static readonly Regex DecReal = new(@"^decreal_(\d+)_(\d+)$");
    static readonly Regex DateText = new(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}$");

    /// <summary>Declared types for expression columns, from the translator's hints and the catalog.</summary>
    string[] HintDecls(Translated tr)
    {
        if (tr.Hints == null || tr.Hints.All(h => h == default)) return null;
        return tr.Hints.Select(h =>
        {
            if (h.decl != null) return h.decl;
            if (h.column == null || tr.Refs == null) return null;
            foreach (var (table, alias) in tr.Refs)
            {
                if (h.qualifier != null && !h.qualifier.Equals(alias, StringComparison.OrdinalIgnoreCase)) continue;
                if (cat.Get(table)?.Cols.TryGetValue(h.column, out var d) != true) continue;
                d = d.Substring(3);
                if (h.fn == "SUM") { var m = DecReal.Match(d); return m.Success ? $"decreal_38_{m.Groups[2].Value}" : d == "bit" ? null : d; }
                return d;
            }
            return null;
        }).ToArray();
    }

    static (List<Col>, List<object[]>) ReadResult(SqliteDataReader r, string[] hints)
    {
        int n = r.FieldCount;
        var decl = new string[n];
        for (int i = 0; i < n; i++)
        {
            string d;
            try { d = r.GetDataTypeName(i); } catch (Exception) { d = ""; }
            decl[i] = d.StartsWith("ss_") ? d.Substring(3) : d == "INTEGER" ? "integer" : ""; // otherwise a storage class: no declared type
            if (hints != null && i < hints.Length && hints[i] != null && decl[i] is "" or "integer") decl[i] = hints[i];
        }
        var rows = new List<object[]>();
        while (r.Read())
        {
            var row = new object[n];
            for (int i = 0; i < n; i++) row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
            rows.Add(row);
        }
        var cols = new List<Col>();
        for (int i = 0; i < n; i++)
        {
            var col = TypeOf(decl[i], rows, i);
            col.Name = r.GetName(i);
            foreach (var row in rows) row[i] = ToClr(col, row[i]);
            if (col.Kind == 's' && rows.Any(row => row[i] is string str && str.Length > 4000)) col.Size = -1;
            if (col.Kind == 'x' && rows.Any(row => row[i] is byte[] b && b.Length > 8000)) col.Size = -1;
            cols.Add(col);
        }
        return (cols, rows);
    }

    static Col TypeOf(string decl, List<object[]> rows, int i)
    {
        switch (decl)
        {
            case "int": return new Col { Kind = 'i', Size = 4 };
            case "integer": return new Col { Kind = 'i', Size = rows.All(r => r[i] is not long l || (l >= int.MinValue && l <= int.MaxValue)) ? 4 : 8 };
            case "bigint": return new Col { Kind = 'i', Size = 8 };
            case "smallint": return new Col { Kind = 'i', Size = 2 };
            case "tinyint": return new Col { Kind = 'i', Size = 1 };
            case "bit": return new Col { Kind = 'b', Size = 1 };
            case "float": return new Col { Kind = 'f', Size = 8 };
            case "real": return new Col { Kind = 'f', Size = 4 };
            case "datetime": return new Col { Kind = 't', Size = 8 };
            case "varbinary": return new Col { Kind = 'x', Size = 8000 };
            case "nvarchar": case "uniqueidentifier": return new Col { Kind = 's', Size = 4000 };
        }
        var m = DecReal.Match(decl);
        if (m.Success) return new Col { Kind = 'd', Prec = byte.Parse(m.Groups[1].Value), Scale = byte.Parse(m.Groups[2].Value) };
        // no declared type: from the values
        var vals = rows.Select(r => r[i]).Where(v => v != null).ToList();
        if (vals.Count == 0) return new Col { Kind = 's', Size = 4000 };
        if (vals.All(v => v is long)) return new Col { Kind = 'i', Size = vals.All(v => (long)v >= int.MinValue && (long)v <= int.MaxValue) ? 4 : 8 };
        if (vals.All(v => v is long or double))
        {
            int scale = 2;
            foreach (var v in vals.OfType<double>())
            {
                string t = v.ToString("0.##########", CultureInfo.InvariantCulture);
                int dot = t.IndexOf('.');
                if (dot >= 0) scale = Math.Max(scale, t.Length - dot - 1);
            }
            return new Col { Kind = 'd', Prec = 38, Scale = (byte)scale };
        }
        if (vals.All(v => v is string s && DateText.IsMatch(s))) return new Col { Kind = 't', Size = 8 };
        if (vals.All(v => v is byte[])) return new Col { Kind = 'x', Size = 8000 };
        return new Col { Kind = 's', Size = 4000 };
    }

    static object ToClr(Col c, object v)
    {
        if (v == null) return null;
        try
        {
            switch (c.Kind)
            {
                case 'i':
                    return v is long ? v : (long)Functions.ToNum(v);
                case 'b': return Functions.ToNum(v is string s && s.Equals("true", StringComparison.OrdinalIgnoreCase) ? 1L : v is string s2 && s2.Equals("false", StringComparison.OrdinalIgnoreCase) ? 0L : v) != 0;
                case 'd':
                    {
                        decimal d = v is long l ? l : v is double db ? (decimal)db : decimal.Parse(Functions.Str(v).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
                        return Math.Round(d, Math.Min((int)c.Scale, 28), MidpointRounding.AwayFromZero);
                    }
                case 'f': return Functions.ToNum(v);
                case 't': return Dates.Get(v);
                case 'x': return v is byte[] ? v : System.Text.Encoding.UTF8.GetBytes(Functions.Str(v));
                default: return Functions.Str(v);
            }
        }
        catch (Exception e) when (e is FormatException or OverflowException or SqlError)
        {
            throw new SqlError(8114, $"Error converting data type of the value '{Functions.Str(v)}' in column '{c.Name}'.");
        }
    }

    // ---------- errors ----------

    public static SqlError Map(Exception e)
    {
        if (e is SqlError se) return se;
        if (e is SqliteException sq)
        {
            var fe = Functions.LastError;
            Functions.LastError = null;
            if (fe != null && sq.Message.Contains(fe.Message)) return fe;
            var wrapped = Regex.Match(sq.Message, @"^SQLite Error \d+: '(.*)'\.$", RegexOptions.Singleline);
            string msg = wrapped.Success ? wrapped.Groups[1].Value : sq.Message;
            var mm = Regex.Match(msg, @"^no such table: (?:main\.|temp\.)?(.+)$");
            if (mm.Success) return new SqlError(208, $"Invalid object name '{Pretty(mm.Groups[1].Value)}'.");
            mm = Regex.Match(msg, @"^no such column: (.+)$");
            if (mm.Success) return new SqlError(207, $"Invalid column name '{mm.Groups[1].Value.Split('.').Last()}'.");
            mm = Regex.Match(msg, @"^(UNIQUE|PRIMARY KEY) constraint failed: (\w+)\.");
            if (mm.Success || msg.StartsWith("UNIQUE constraint failed"))
                return new SqlError(2627, $"Violation of PRIMARY KEY or UNIQUE constraint. Cannot insert duplicate key in object '{(mm.Success ? mm.Groups[2].Value : "")}'. ({msg})");
            mm = Regex.Match(msg, @"^NOT NULL constraint failed: ([^.]+)\.(.+)$");
            if (mm.Success) return new SqlError(515, $"Cannot insert the value NULL into column '{mm.Groups[2].Value}', table '{mm.Groups[1].Value}'; column does not allow nulls. INSERT fails.");
            mm = Regex.Match(msg, "^near \"(.+)\": syntax error$");
            if (mm.Success) return new SqlError(102, $"Incorrect syntax near '{mm.Groups[1].Value}'.");
            mm = Regex.Match(msg, @"^no such function: (.+)$");
            if (mm.Success) return new SqlError(195, $"'{mm.Groups[1].Value}' is not a recognized built-in function name.");
            return new SqlError(50000, msg);
        }
        return new SqlError(50000, e.Message);
    }

    static string Pretty(string name) => name.Contains('#') ? name.Substring(0, name.IndexOf('#', 1)) : name;

    sealed class NullSink : ISink
    {
        public void Result(List<Col> cols, List<object[]> rows) { }
        public void Done(bool withCount, long rows, ushort curCmd, bool inProc) { }
        public void ReturnStatus(int value) { }
        public void DoneProc() { }
        public void EnvChange(byte type, byte[] newValue, byte[] oldValue) { }
        public void ReturnValue(string name, Col type, object value) { }
    }

    /// <summary>Variables of one batch or procedure call, and the names that the translator needs.</summary>
    public sealed class Scope : ITranslateContext, IDisposable
    {
        static int serials;
        readonly Engine engine;
        public readonly Session Session;
        public readonly Dictionary<string, (string type, object value)> Vars = new(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, string> Types = new(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, string> TableVars = new(StringComparer.OrdinalIgnoreCase);
        public int? Return;
        public bool Returned;
        public int Serial = Interlocked.Increment(ref serials);

        public Scope(Engine e, Session s) { engine = e; Session = s; }

        public string TempName(string h) => h.StartsWith("##") ? h : h + "#" + Session.Id;
        public string TableVar(string v) => TableVars.TryGetValue(v.Substring(1), out var n) ? n : null;
        public object SysVar(string name) => name switch
        {
            "@@ROWCOUNT" => Session.RowCount,
            "@@TRANCOUNT" => (long)Session.TranCount,
            "@@ERROR" => 0L,
            "@@SPID" => (long)Session.Id,
            "@@FETCH_STATUS" => -1L,
            "@@VERSION" => "Microsoft SQL Server stand-in (SQLite)",
            "@@SERVERNAME" => "localhost",
            _ => throw new SqlError(137, $"Must declare the scalar variable \"{name}\"."),
        };

        public void Dispose()
        {
            foreach (var t in TableVars.Values)
            {
                try { engine.Sql($"DROP TABLE IF EXISTS temp.{Schema.Q(t)}"); } catch (SqliteException) { }
                engine.cat.Drop(t);
            }
            TableVars.Clear();
        }
    }
}
