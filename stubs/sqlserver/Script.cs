// Stand-in for SQL Server: splits a T-SQL batch into statements (control flow, variables, EXEC, DML).
namespace SqlServerStub;

public abstract class Stmt { public int Line; }
public sealed class SqlStmt : Stmt { public List<Tok> Toks; }
public sealed class IfStmt : Stmt { public List<Tok> Cond; public Stmt Then, Else; }
public sealed class WhileStmt : Stmt { public List<Tok> Cond; public Stmt Body; }
public sealed class BlockStmt : Stmt { public List<Stmt> Body = new(); }
public sealed class TryStmt : Stmt { public BlockStmt Try, Catch; }
public sealed class DeclareStmt : Stmt { public List<(string name, string type, List<Tok> init, List<Tok> table)> Vars = new(); }
public sealed class SetVarStmt : Stmt { public string Var, Op; public List<Tok> Expr; }
public sealed class SetOptionStmt : Stmt { public List<Tok> Toks; }
public sealed class ExecStmt : Stmt { public string RetVar, Proc; public List<(string name, List<Tok> value, bool output)> Args = new(); public List<Tok> Dynamic; }
public sealed class ReturnStmt : Stmt { public List<Tok> Expr; }
public sealed class TranStmt : Stmt { public string Kind; }
public sealed class RaiseStmt : Stmt { public List<Tok> Args; }
public sealed class LoopCtlStmt : Stmt { public bool Break; }
public sealed class NoopStmt : Stmt { }
public sealed class CreateModuleStmt : Stmt { public string Kind; public List<Tok> Toks; }

public sealed class Script
{
    readonly List<Tok> t;
    int pos;

    Script(List<Tok> toks) { t = toks; }

    public static List<Stmt> Parse(string sql) => Parse(Lexer.Lex(sql));

    public static List<Stmt> Parse(List<Tok> toks)
    {
        var s = new Script(toks);
        var list = s.ParseList(false);
        if (s.pos < toks.Count) throw new SqlError(156, $"Incorrect syntax near the keyword '{toks[s.pos].Text}'.");
        return list;
    }

    Tok Cur => pos < t.Count ? t[pos] : null;
    Tok At(int k) => pos + k < t.Count ? t[pos + k] : null;
    bool CurIs(string w) => Cur != null && Cur.Is(w);

    List<Stmt> ParseList(bool untilEnd)
    {
        var list = new List<Stmt>();
        while (pos < t.Count)
        {
            if (Cur.IsOp(";")) { pos++; continue; }
            if (untilEnd && CurIs("END")) break;
            // GO is skipped inside a batch here, while SQL Server itself rejects GO, which only
            // client tools treat as a separator.
            if (CurIs("GO")) { pos++; continue; }
            list.Add(ParseOne());
        }
        return list;
    }

    Stmt ParseOne()
    {
        while (Cur != null && Cur.IsOp(";")) pos++;
        if (Cur == null) throw new SqlError(102, "Incorrect syntax near the end of the batch.");
        var first = Cur;
        int line = first.Line;
        Stmt st = ParseOneCore(first);
        st.Line = line;
        return st;
    }

    Stmt ParseOneCore(Tok first)
    {
        // A batch that begins with a procedure's name runs it (EXEC may be left out there).
        if (pos == 0 && first.IsName && !StatementWord(first) && !first.Is("WITH")) return Exec(false);
        switch (first.Type == T.Word ? first.Upper : "")
        {
            case "IF":
                {
                    pos++;
                    var st = new IfStmt { Cond = ReadCondition() };
                    st.Then = ParseOne();
                    while (Cur != null && Cur.IsOp(";")) pos++;
                    if (CurIs("ELSE")) { pos++; st.Else = ParseOne(); }
                    return st;
                }
            case "WHILE":
                {
                    pos++;
                    var st = new WhileStmt { Cond = ReadCondition() };
                    st.Body = ParseOne();
                    return st;
                }
            case "BEGIN":
                {
                    if (At(1) != null && (At(1).Is("TRAN") || At(1).Is("TRANSACTION")))
                    {
                        pos += 2;
                        if (Cur != null && (Cur.Type == T.Var || (Cur.IsName && !StatementWord(Cur)))) pos++;
                        return new TranStmt { Kind = "BEGIN" };
                    }
                    if (At(1) != null && At(1).Is("TRY"))
                    {
                        pos += 2;
                        var tr = new TryStmt { Try = new BlockStmt { Body = ParseList(true) } };
                        Expect("END"); Expect("TRY");
                        while (Cur != null && Cur.IsOp(";")) pos++;
                        Expect("BEGIN"); Expect("CATCH");
                        tr.Catch = new BlockStmt { Body = ParseList(true) };
                        Expect("END"); Expect("CATCH");
                        return tr;
                    }
                    pos++;
                    var b = new BlockStmt { Body = ParseList(true) };
                    Expect("END");
                    return b;
                }
            case "DECLARE": return Declare();
            case "SET":
                if (At(1)?.Type == T.Var)
                {
                    pos++;
                    var sv = new SetVarStmt { Var = Cur.Text.Substring(1) };
                    pos++;
                    if (Cur == null || Cur.Type != T.Op || Cur.Text is not ("=" or "+=" or "-=" or "*=" or "/="))
                        throw new SqlError(102, $"Incorrect syntax near '{Cur?.Text}'.");
                    sv.Op = Cur.Text;
                    pos++;
                    sv.Expr = ReadStatement("SET");
                    return sv;
                }
                return new SetOptionStmt { Toks = ReadStatement("SET") };
            case "EXEC": case "EXECUTE": return Exec();
            case "RETURN":
                pos++;
                return new ReturnStmt { Expr = ReadStatement("RETURN") };
            case "COMMIT": case "ROLLBACK": case "SAVE":
                {
                    pos++;
                    if (Cur != null && (Cur.Is("TRAN") || Cur.Is("TRANSACTION") || Cur.Is("WORK"))) pos++;
                    // Transaction and savepoint names are read and dropped, so a ROLLBACK to a
                    // savepoint cannot be told apart from a full rollback, unlike SQL Server.
                    if (Cur != null && (Cur.Type == T.Var || (Cur.IsName && !StatementWord(Cur)))) pos++;
                    return new TranStmt { Kind = first.Upper };
                }
            case "PRINT": case "USE":
                // PRINT sends no message and USE switches no database here, unlike SQL Server.
                pos++;
                ReadStatement("PRINT");
                return new NoopStmt();
            case "RAISERROR": case "THROW":
                pos++;
                return new RaiseStmt { Args = ReadStatement("RAISE") };
            case "BREAK": case "CONTINUE":
                pos++;
                return new LoopCtlStmt { Break = first.Is("BREAK") };
            case "CREATE": case "ALTER":
                {
                    int k = 1;
                    if (At(1) != null && At(1).Is("OR") && At(2) != null && At(2).Is("ALTER")) k = 3;
                    string what = At(k)?.Upper;
                    if (what is "PROC" or "PROCEDURE" or "FUNCTION" or "TRIGGER" or "VIEW")
                    {
                        // The module takes the rest of the batch even when it is not the first
                        // statement, where SQL Server would refuse it.
                        var toks = t.GetRange(pos, t.Count - pos);
                        pos = t.Count;
                        return new CreateModuleStmt { Kind = what == "PROC" ? "PROCEDURE" : what, Toks = toks };
                    }
                    break;
                }
        }
        return new SqlStmt { Toks = ReadStatement(first.Type == T.Word ? first.Upper : "") };
    }

    void Expect(string w)
    {
        if (!CurIs(w)) throw new SqlError(102, $"Incorrect syntax near '{Cur?.Text ?? "end of batch"}'; expected {w}.");
        pos++;
    }

    Stmt Declare()
    {
        pos++;
        var d = new DeclareStmt();
        while (true)
        {
            if (Cur?.Type != T.Var) throw new SqlError(102, $"Incorrect syntax near '{Cur?.Text}'.");
            string name = Cur.Text.Substring(1);
            pos++;
            if (CurIs("AS")) pos++;
            if (CurIs("TABLE"))
            {
                pos++;
                int start = pos;
                SkipGroup();
                d.Vars.Add((name, "table", null, t.GetRange(start, pos - start)));
            }
            else if (CurIs("CURSOR")) throw new SqlError(50000, "Cursors are not supported by the SQL Server stand-in.");
            else
            {
                string type = Cur.Text.ToLowerInvariant();
                pos++;
                if (Cur != null && Cur.IsOp("("))
                {
                    int start = pos;
                    SkipGroup();
                    type += string.Concat(t.GetRange(start, pos - start).Select(x => x.Text)).ToLowerInvariant();
                }
                List<Tok> init = null;
                if (Cur != null && Cur.IsOp("=")) { pos++; init = ReadStatement("DECLARE", stopAtComma: true); }
                d.Vars.Add((name, type, init, null));
            }
            if (Cur != null && Cur.IsOp(",")) { pos++; continue; }
            break;
        }
        return d;
    }

    void SkipGroup()
    {
        int depth = 0;
        do
        {
            if (Cur.IsOp("(")) depth++;
            else if (Cur.IsOp(")")) depth--;
            pos++;
        } while (depth > 0 && pos < t.Count);
    }

    Stmt Exec(bool palavra = true)
    {
        if (palavra) pos++;
        var e = new ExecStmt();
        if (Cur != null && Cur.IsOp("("))
        {
            int start = pos;
            SkipGroup();
            e.Dynamic = t.GetRange(start, pos - start);
            return e;
        }
        if (Cur?.Type == T.Var && At(1)?.IsOp("=") == true) { e.RetVar = Cur.Text.Substring(1); pos += 2; }
        if (Cur == null) throw new SqlError(102, "Incorrect syntax near 'EXEC'.");
        e.Proc = Cur.Text;
        pos++;
        while (Cur != null && Cur.IsOp(".") && At(1) != null) { e.Proc = At(1).Text; pos += 2; }
        var args = ReadStatement("EXEC");
        var parts = new List<List<Tok>> { new() };
        int depth = 0;
        foreach (var a in args)
        {
            if (a.IsOp("(")) depth++;
            if (a.IsOp(")")) depth--;
            if (depth == 0 && a.IsOp(",")) parts.Add(new List<Tok>()); else parts[^1].Add(a);
        }
        foreach (var p in parts.Where(p => p.Count > 0))
        {
            string name = null;
            var v = p;
            if (p.Count > 2 && p[0].Type == T.Var && p[1].IsOp("=")) { name = p[0].Text.Substring(1); v = p.Skip(2).ToList(); }
            bool output = v.Count > 1 && (v[^1].Is("OUTPUT") || v[^1].Is("OUT"));
            if (output) v = v.Take(v.Count - 1).ToList();
            e.Args.Add((name, v, output));
        }
        return e;
    }

    static readonly HashSet<string> Starters = new(StringComparer.OrdinalIgnoreCase)
    { "INSERT", "UPDATE", "DELETE", "DECLARE", "IF", "ELSE", "BEGIN", "END", "EXEC", "EXECUTE", "RETURN", "PRINT", "WHILE",
      "CREATE", "DROP", "TRUNCATE", "COMMIT", "ROLLBACK", "RAISERROR", "THROW", "BREAK", "CONTINUE", "ALTER", "USE", "SAVE", "SELECT", "SET", "MERGE" };

    static bool StatementWord(Tok tok) => tok.Type == T.Word && Starters.Contains(tok.Text);

    /// <summary>An IF/WHILE condition: up to the first statement keyword outside parentheses.</summary>
    List<Tok> ReadCondition()
    {
        int start = pos, depth = 0, cases = 0;
        while (pos < t.Count)
        {
            var c = t[pos];
            if (c.IsOp("(")) depth++;
            else if (c.IsOp(")")) depth--;
            else if (c.Is("CASE")) cases++;
            else if (c.Is("END") && cases > 0) cases--;
            else if (depth == 0 && cases == 0 && StatementWord(c)) break;
            pos++;
        }
        if (pos == start) throw new SqlError(102, "Incorrect syntax near 'IF'.");
        return t.GetRange(start, pos - start);
    }

    /// <summary>Reads one statement's tokens: up to ';' or the keyword that starts the next statement.</summary>
    List<Tok> ReadStatement(string kind, bool stopAtComma = false)
    {
        int start = pos, depth = 0, cases = 0;
        bool sawSet = false, sawBody = false;
        while (pos < t.Count)
        {
            var c = t[pos];
            if (c.IsOp("(")) depth++;
            else if (c.IsOp(")")) { if (depth == 0) break; depth--; }
            else if (c.Is("CASE")) cases++;
            else if (c.Is("END") && cases > 0) cases--;
            else if (depth == 0 && cases == 0)
            {
                if (c.IsOp(";")) { var r = t.GetRange(start, pos - start); pos++; return r; }
                if (stopAtComma && c.IsOp(",")) break;
                if (pos > start && c.Type == T.Word && Starters.Contains(c.Text))
                {
                    var prev = t[pos - 1];
                    string u = c.Upper;
                    bool continues = false;
                    if (u == "SELECT")
                        continues = prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT") ||
                                    (kind is "INSERT" or "WITH" && !sawBody);
                    else if (u == "SET") continues = kind == "UPDATE" && !sawSet;
                    else if (u == "DROP" || u == "UPDATE" || u == "DELETE") continues = kind == "ALTER" || prev.Is("ON") || prev.Is("FOR");
                    else if (u == "EXEC" || u == "EXECUTE") continues = kind == "INSERT" && !sawBody;
                    if (u == "SELECT" && continues) sawBody = true;
                    if (u == "SET" && continues) sawSet = true;
                    if (!continues) break;
                }
                if (c.Is("VALUES")) sawBody = true;
            }
            pos++;
        }
        return t.GetRange(start, pos - start);
    }
}
