// Stand-in for SQL Server: the T-SQL tokenizer that the translator and the interpreter work on.
using System.Text;

namespace SqlServerStub;

public enum T { Word, QId, Str, Num, Var, Op }

public sealed class Tok
{
    public T Type;
    public string Text;   // Word: as written; QId: unquoted name; Str: value; Var: name with @; Op: the operator
    public int Line;

    public Tok(T type, string text, int line = 0) { Type = type; Text = text; Line = line; }

    public bool Is(string word) => Type == T.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
    public bool IsOp(string op) => Type == T.Op && Text == op;
    public bool IsName => Type == T.Word || Type == T.QId;
    public string Upper => Text.ToUpperInvariant();

    public string Render() => Type switch
    {
        T.QId => "\"" + Text.Replace("\"", "\"\"") + "\"",
        T.Str => "'" + Text.Replace("'", "''") + "'",
        T.Var => "@" + Text.Substring(1).ToLowerInvariant(),
        T.Word when Text.StartsWith('#') => "\"" + Text + "\"",
        _ => Text,
    };

    public override string ToString() => Render();
}

public static class Lexer
{
    public static List<Tok> Lex(string sql)
    {
        var list = new List<Tok>();
        int i = 0, n = sql.Length, line = 1;
        while (i < n)
        {
            char c = sql[i];
            if (c == '\n') { line++; i++; continue; }
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && i + 1 < n && sql[i + 1] == '-')
            {
                while (i < n && sql[i] != '\n') i++;
                continue;
            }
            if (c == '/' && i + 1 < n && sql[i + 1] == '*')
            {
                int depth = 0;
                do
                {
                    if (sql[i] == '\n') line++;
                    if (i + 1 < n && sql[i] == '/' && sql[i + 1] == '*') { depth++; i += 2; }
                    else if (i + 1 < n && sql[i] == '*' && sql[i + 1] == '/') { depth--; i += 2; }
                    else i++;
                } while (i < n && depth > 0);
                continue;
            }
            if ((c == 'N' || c == 'n') && i + 1 < n && sql[i + 1] == '\'') { i++; c = '\''; }
            if (c == '\'')
            {
                var sb = new StringBuilder();
                i++;
                while (true)
                {
                    if (i >= n) throw new SqlError(105, "Unclosed quotation mark after the character string '" + sb + "'.");
                    if (sql[i] == '\'')
                    {
                        if (i + 1 < n && sql[i + 1] == '\'') { sb.Append('\''); i += 2; continue; }
                        i++;
                        break;
                    }
                    if (sql[i] == '\n') line++;
                    sb.Append(sql[i++]);
                }
                list.Add(new Tok(T.Str, sb.ToString(), line));
                continue;
            }
            if (c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : '"';
                var sb = new StringBuilder();
                i++;
                while (i < n)
                {
                    if (sql[i] == close)
                    {
                        if (i + 1 < n && sql[i + 1] == close) { sb.Append(close); i += 2; continue; }
                        break;
                    }
                    sb.Append(sql[i++]);
                }
                // An unclosed bracket or double quote runs the name to the end of the script here,
                // where SQL Server raises a syntax error.
                i++;
                string name = sb.ToString();
                list.Add(name.StartsWith('#') ? new Tok(T.Word, name, line) : new Tok(T.QId, name, line));
                continue;
            }
            if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(sql[i + 1])))
            {
                int s = i;
                if (c == '0' && i + 1 < n && (sql[i + 1] == 'x' || sql[i + 1] == 'X'))
                {
                    i += 2;
                    while (i < n && Uri.IsHexDigit(sql[i])) i++;
                }
                else
                {
                    while (i < n && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
                    if (i < n && (sql[i] == 'e' || sql[i] == 'E') && i + 1 < n && (char.IsDigit(sql[i + 1]) || sql[i + 1] == '-' || sql[i + 1] == '+'))
                    {
                        i += 2;
                        while (i < n && char.IsDigit(sql[i])) i++;
                    }
                }
                list.Add(new Tok(T.Num, sql.Substring(s, i - s), line));
                continue;
            }
            if (c == '@' || c == '#' || char.IsLetter(c) || c == '_')
            {
                int s = i;
                i++;
                while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '#' || sql[i] == '$')) i++;
                string w = sql.Substring(s, i - s);
                list.Add(new Tok(c == '@' ? T.Var : T.Word, w, line));
                continue;
            }
            if (i + 1 < n)
            {
                string two = sql.Substring(i, 2);
                if (two is "<=" or ">=" or "<>" or "!=" or "!<" or "!>" or "+=" or "-=" or "*=" or "/=" or "||")
                {
                    list.Add(new Tok(T.Op, two == "!<" ? ">=" : two == "!>" ? "<=" : two, line));
                    i += 2;
                    continue;
                }
            }
            list.Add(new Tok(T.Op, c.ToString(), line));
            i++;
        }
        return list;
    }

    /// <summary>Splits a script into batches on lines that are just GO.</summary>
    public static List<(string text, int line)> SplitBatches(string script)
    {
        var batches = new List<(string, int)>();
        var sb = new StringBuilder();
        int lineNo = 0, start = 1;
        foreach (var raw in script.Replace("\r\n", "\n").Split('\n'))
        {
            lineNo++;
            // Only a bare GO splits batches here; sqlcmd also accepts GO followed by a repeat
            // count, such as GO 2, which this stub keeps in the batch text.
            if (raw.Trim().Equals("GO", StringComparison.OrdinalIgnoreCase))
            {
                if (sb.ToString().Trim().Length > 0) batches.Add((sb.ToString(), start));
                sb.Clear();
                start = lineNo + 1;
                continue;
            }
            sb.Append(raw).Append('\n');
        }
        if (sb.ToString().Trim().Length > 0) batches.Add((sb.ToString(), start));
        return batches;
    }

    public static string Render(IEnumerable<Tok> toks) => string.Join(" ", toks.Select(t => t.Render()));
}

public sealed class SqlError : Exception
{
    public int Number;
    public SqlError(int number, string message) : base(message) { Number = number; }
}
