// Stand-in for SQL Server: the T-SQL functions, the + operator, dates and collations, as SQLite functions.
using System.Globalization;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStub;

public static class Functions
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly CompareInfo Cmp = CultureInfo.InvariantCulture.CompareInfo;
    const CompareOptions CI = CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace | CompareOptions.IgnoreKanaType | CompareOptions.IgnoreWidth;

    public static void Register(SqliteConnection c, Engine engine)
    {
        c.CreateCollation("CI", (a, b) => Cmp.Compare(a.TrimEnd(' '), b.TrimEnd(' '), CI));
        c.CreateCollation("DT", (a, b) => string.CompareOrdinal(NormDate(a), NormDate(b)));

        F(c, "_add", a => Add(a[0], a[1], true));
        F(c, "_sub", a => Add(a[0], a[1], false));
        F(c, "_getdate", a => Dates.Format(DateTime.Now));
        F(c, "_getutcdate", a => Dates.Format(DateTime.UtcNow));
        F(c, "_newid", a => Guid.NewGuid().ToString().ToUpperInvariant());
        F(c, "_ident", a => engine.Current?.LastIdentity ?? (object)DBNull.Value);
        F(c, "_errmsg", a => engine.Current?.LastError ?? (object)DBNull.Value);
        F(c, "_errnum", a => engine.Current?.LastErrorNumber ?? (object)DBNull.Value);
        F(c, "_object_id", a => engine.ObjectId(Str(a[0])) ?? (object)DBNull.Value);
        F(c, "_dt", a => Dates.TryParse(a[0], out var d) ? Dates.Format(d) : a[0]);
        // A DECIMAL(p,s) column keeps its value at scale s, rounded half away from zero (via decimal: 15 significant digits drop the float noise).
        F(c, "_dec", a => a[0] is double d && Math.Abs(d) < 1e28 ? (double)Math.Round((decimal)d, Math.Min((int)(long)a[1], 28), MidpointRounding.AwayFromZero) : a[0]);
        F(c, "_convert", a => Convert(Str(a[0]), a[1], a[2], false));
        F(c, "_tryconvert", a => Convert(Str(a[0]), a[1], a[2], true));
        F(c, "_dateadd", a => Null(a[1], a[2]) ? DBNull.Value : Dates.Format(DateAdd(Str(a[0]), (int)ToNum(a[1]), Dates.Get(a[2]))));
        F(c, "_datediff", a => Null(a[1], a[2]) ? DBNull.Value : DateDiff(Str(a[0]), Dates.Get(a[1]), Dates.Get(a[2])));
        F(c, "_datepart", a => Null(a[1]) ? DBNull.Value : DatePart(Str(a[0]), Dates.Get(a[1])));
        F(c, "_datename", a => Null(a[1]) ? DBNull.Value : Str(a[0]).ToLowerInvariant() is "month" or "mm" or "m"
            ? Dates.Get(a[1]).ToString("MMMM", Inv) : Str(a[0]).ToLowerInvariant() is "weekday" or "dw" ? Dates.Get(a[1]).DayOfWeek.ToString()
            : System.Convert.ToString(DatePart(Str(a[0]), Dates.Get(a[1])), Inv));
        F(c, "_eomonth", a => { if (Null(a[0])) return DBNull.Value; var d = Dates.Get(a[0]).Date; if (a.Length > 1) d = d.AddMonths((int)ToNum(a[1])); return Dates.Format(new DateTime(d.Year, d.Month, DateTime.DaysInMonth(d.Year, d.Month))); });
        F(c, "_len", a => Null(a[0]) ? DBNull.Value : (long)Str(a[0]).TrimEnd(' ').Length);
        F(c, "_charindex", a =>
        {
            if (Null(a[0], a[1])) return DBNull.Value;
            string find = Str(a[0]), s = Str(a[1]);
            int start = a.Length > 2 && !Null(a[2]) ? Math.Max(1, (int)ToNum(a[2])) : 1;
            if (start > s.Length) return 0L;
            return (long)(Cmp.IndexOf(s, find, start - 1, CI) + 1);
        });
        // A negative length gives an empty string in this stub, unlike SQL Server, where LEFT
        // raises an invalid length error.
        F(c, "_left", a => Null(a[0], a[1]) ? DBNull.Value : Str(a[0]).Substring(0, Math.Clamp((int)ToNum(a[1]), 0, Str(a[0]).Length)));
        // A negative length also gives an empty string here, while SQL Server's RIGHT raises an
        // error.
        F(c, "_right", a => { if (Null(a[0], a[1])) return DBNull.Value; string s = Str(a[0]); int n = Math.Clamp((int)ToNum(a[1]), 0, s.Length); return s.Substring(s.Length - n); });
        // A negative count gives an empty string in this stub, unlike SQL Server, where REPLICATE
        // returns NULL.
        F(c, "_replicate", a => Null(a[0], a[1]) ? DBNull.Value : string.Concat(Enumerable.Repeat(Str(a[0]), Math.Max(0, (int)ToNum(a[1])))));
        F(c, "_reverse", a => Null(a[0]) ? DBNull.Value : new string(Str(a[0]).Reverse().ToArray()));
        F(c, "_stuff", a =>
        {
            if (Null(a[0], a[1], a[2])) return DBNull.Value;
            string s = Str(a[0]); int st = (int)ToNum(a[1]) - 1, len = (int)ToNum(a[2]);
            if (st < 0 || st > s.Length) return DBNull.Value;
            return s.Substring(0, st) + (Null(a[3]) ? "" : Str(a[3])) + s.Substring(Math.Min(s.Length, st + len));
        });
        F(c, "_isnumeric", a => !Null(a[0]) && (a[0] is long or double || double.TryParse(Str(a[0]).Trim(), NumberStyles.Float, Inv, out _)) ? 1L : 0L);
        F(c, "_ceiling", a => Null(a[0]) ? DBNull.Value : a[0] is long ? a[0] : Math.Ceiling(ToNum(a[0])));
        F(c, "_floor", a => Null(a[0]) ? DBNull.Value : a[0] is long ? a[0] : Math.Floor(ToNum(a[0])));
        F(c, "_power", a => Null(a[0], a[1]) ? DBNull.Value : a[0] is long && a[1] is long ? (object)(long)Math.Pow(ToNum(a[0]), ToNum(a[1])) : Math.Pow(ToNum(a[0]), ToNum(a[1])));
        F(c, "_round", a =>
        {
            if (Null(a[0])) return DBNull.Value;
            int n = a.Length > 1 && !Null(a[1]) ? (int)ToNum(a[1]) : 0;
            bool trunc = a.Length > 2 && !Null(a[2]) && ToNum(a[2]) != 0;
            double v = ToNum(a[0]), f = Math.Pow(10, n);
            double r = trunc ? Math.Truncate(v * f) / f : Math.Round(v * f, MidpointRounding.AwayFromZero) / f;
            return a[0] is long ? (object)(long)r : r;
        });
        // A number wider than the length comes out in full here, while SQL Server's STR returns
        // that many asterisks instead.
        F(c, "_str", a => Null(a[0]) ? DBNull.Value : ToNum(a[0]).ToString("F" + (a.Length > 2 ? (int)ToNum(a[2]) : 0), Inv).PadLeft(a.Length > 1 ? (int)ToNum(a[1]) : 10));
        F(c, "upper", a => Null(a[0]) ? DBNull.Value : Str(a[0]).ToUpperInvariant());
        F(c, "lower", a => Null(a[0]) ? DBNull.Value : Str(a[0]).ToLowerInvariant());
        F(c, "replace", a =>
        {
            if (Null(a[0], a[1], a[2])) return DBNull.Value;
            string s = Str(a[0]), find = Str(a[1]), rep = Str(a[2]);
            if (find.Length == 0) return s;
            var sb = new StringBuilder();
            int pos = 0;
            while (true)
            {
                int at = Cmp.IndexOf(s, find, pos, CompareOptions.IgnoreCase);
                if (at < 0) break;
                sb.Append(s, pos, at - pos).Append(rep);
                pos = at + find.Length;
            }
            return sb.Append(s, pos, s.Length - pos).ToString();
        });
        F(c, "like", a => Null(a[0], a[1]) ? DBNull.Value : Like(Str(a[1]), Str(a[0]), a.Length > 2 && !Null(a[2]) ? Str(a[2])[0] : '\0') ? 1L : 0L);
    }

    [ThreadStatic] public static SqlError LastError;

    static void F(SqliteConnection c, string name, Func<object[], object> fn) =>
        c.CreateFunction(name, (object[] args) =>
        {
            try { return fn(args) ?? DBNull.Value; }
            catch (SqlError e) { LastError = e; throw; }
        }, false);

    static bool Null(params object[] v) => v.Any(x => x == null || x is DBNull);
    public static string Str(object v) => v switch
    {
        null or DBNull => null,
        string s => s,
        double d => d.ToString("0.############", Inv),
        byte[] b => Encoding.UTF8.GetString(b),
        _ => System.Convert.ToString(v, Inv),
    };

    static string NormDate(string s) =>
        s.Length == 23 && s[4] == '-' && s[10] == ' ' ? s : Dates.TryParse(s, out var d) ? Dates.Format(d) : s;

    public static double ToNum(object v)
    {
        if (v is long l) return l;
        if (v is double d) return d;
        string s = Str(v)?.Trim();
        if (s == "") return 0;
        if (s != null && double.TryParse(s, NumberStyles.Float, Inv, out var r)) return r;
        throw new SqlError(245, $"Conversion failed when converting the varchar value '{s}' to data type int.");
    }

    /// <summary>Numeric value of a text for +: integer text stays integer.</summary>
    static object Number(object v)
    {
        if (v is long or double) return v;
        string s = Str(v).Trim();
        if (s == "") return 0L;
        if (long.TryParse(s, NumberStyles.Integer, Inv, out var l)) return l;
        if (double.TryParse(s, NumberStyles.Float, Inv, out var d)) return d;
        throw new SqlError(245, $"Conversion failed when converting the varchar value '{s}' to data type int.");
    }

    static object Add(object a, object b, bool plus)
    {
        if (Null(a, b)) return DBNull.Value;
        if (plus && a is string sa && b is string sb) return sa + sb;
        // datetime + number: days
        if (a is string da && b is long or double && Dates.LooksLikeDate(da) && Dates.TryParse(da, out var dt))
            return Dates.Format(dt.AddDays(plus ? ToNum(b) : -ToNum(b)));
        if (a is string ds && b is string ds2 && !plus && Dates.LooksLikeDate(ds) && Dates.LooksLikeDate(ds2))
            return Dates.Format(new DateTime(1900, 1, 1) + (Dates.Get(ds) - Dates.Get(ds2)));
        a = Number(a); b = Number(b);
        if (a is long x && b is long y) return plus ? x + y : x - y;
        return plus ? ToNum(a) + ToNum(b) : ToNum(a) - ToNum(b);
    }

    // ---------- CONVERT / CAST ----------

    public static object Convert(string type, object v, object style, bool tryOnly)
    {
        if (v == null || v is DBNull) return DBNull.Value;
        try { return ConvertCore(type, v, style is DBNull || style == null ? -1 : (int)ToNum(style)); }
        catch (SqlError) when (tryOnly) { return DBNull.Value; }
    }

    static object ConvertCore(string type, object v, int style)
    {
        string baseType = type.Split('(')[0];
        int len = -1;
        var args = type.Contains('(') ? type[(type.IndexOf('(') + 1)..type.IndexOf(')')].Split(',') : Array.Empty<string>();
        switch (baseType)
        {
            case "varchar": case "nvarchar": case "char": case "nchar": case "text": case "ntext": case "sysname":
                {
                    string s;
                    if (args.Length > 0 && args[0] != "max") len = int.Parse(args[0]);
                    else if (args.Length == 0) len = 30;
                    if (v is string str && style >= 0 && Dates.LooksLikeDate(str) && Dates.TryParse(str, out var d)) s = Dates.Style(d, style);
                    else if (v is double dbl) s = dbl.ToString("0.##############", Inv);
                    else s = Str(v);
                    if (len >= 0 && s.Length > len) s = s.Substring(0, len);
                    if (baseType is "char" or "nchar" && len > 0) s = s.PadRight(len);
                    return s;
                }
            case "int": case "bigint": case "smallint": case "tinyint":
                {
                    if (v is long) return v;
                    // There is no range check, so smallint and tinyint targets take any value
                    // here, where SQL Server raises an arithmetic overflow error.
                    if (v is double dd) return (long)Math.Truncate(dd);
                    string s = Str(v).Trim();
                    if (s == "") return 0L;
                    if (long.TryParse(s, NumberStyles.Integer, Inv, out var l)) return l;
                    throw new SqlError(245, $"Conversion failed when converting the {(v is string ? "varchar" : "")} value '{s}' to data type {baseType}.".Replace("  ", " "));
                }
            case "decimal": case "numeric": case "money": case "smallmoney":
                {
                    int scale = baseType.EndsWith("money") ? 4 : args.Length > 1 ? int.Parse(args[1]) : 0;
                    double n = v is long or double ? ToNum(v) : double.TryParse(Str(v).Trim(), NumberStyles.Float, Inv, out var p) ? p
                        : throw new SqlError(8114, "Error converting data type varchar to numeric.");
                    // Only the scale is applied and the precision is ignored, so a value too large
                    // for decimal(p,s) passes here, while SQL Server raises an arithmetic overflow
                    // error.
                    return Math.Round(n, scale, MidpointRounding.AwayFromZero);
                }
            case "float": case "real":
                return v is long or double ? ToNum(v) : double.TryParse(Str(v).Trim(), NumberStyles.Float, Inv, out var f) ? f
                    : throw new SqlError(8114, "Error converting data type varchar to float.");
            case "bit":
                if (v is string bs) return bs.Trim().Equals("true", StringComparison.OrdinalIgnoreCase) ? 1L : bs.Trim().Equals("false", StringComparison.OrdinalIgnoreCase) ? 0L : ToNum(v) != 0 ? 1L : 0L;
                return ToNum(v) != 0 ? 1L : 0L;
            case "datetime": case "datetime2": case "smalldatetime": case "date": case "datetimeoffset":
                {
                    DateTime d;
                    if (v is long or double) d = new DateTime(1900, 1, 1).AddDays(ToNum(v));
                    else if (!Dates.TryParse(v, out d, style))
                        throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
                    if (baseType == "date") d = d.Date;
                    return Dates.Format(d);
                }
            case "time":
                // Text that is not a time comes back unchanged here, whereas SQL Server raises a
                // conversion error.
                return Dates.TryParse(v, out var t) ? t.ToString("HH:mm:ss", Inv) : Str(v);
            default:
                return v;
        }
    }

    // ---------- dates ----------

    static string Part(string p) => p.ToLowerInvariant() switch
    {
        "year" or "yy" or "yyyy" => "year",
        "quarter" or "qq" or "q" => "quarter",
        "month" or "mm" or "m" => "month",
        "dayofyear" or "dy" or "y" => "dayofyear",
        "day" or "dd" or "d" => "day",
        "week" or "wk" or "ww" => "week",
        "weekday" or "dw" or "w" => "weekday",
        "hour" or "hh" => "hour",
        "minute" or "mi" or "n" => "minute",
        "second" or "ss" or "s" => "second",
        "millisecond" or "ms" => "millisecond",
        var x => throw new SqlError(155, $"'{x}' is not a recognized datepart option."),
    };

    static DateTime DateAdd(string part, int n, DateTime d) => Part(part) switch
    {
        "year" => d.AddYears(n),
        "quarter" => d.AddMonths(3 * n),
        "month" => d.AddMonths(n),
        "dayofyear" or "day" or "weekday" => d.AddDays(n),
        "week" => d.AddDays(7 * n),
        "hour" => d.AddHours(n),
        "minute" => d.AddMinutes(n),
        "second" => d.AddSeconds(n),
        _ => d.AddMilliseconds(n),
    };

    static long DateDiff(string part, DateTime a, DateTime b) => Part(part) switch
    {
        "year" => b.Year - a.Year,
        "quarter" => (b.Year - a.Year) * 4 + (b.Month - 1) / 3 - (a.Month - 1) / 3,
        "month" => (b.Year - a.Year) * 12 + b.Month - a.Month,
        "dayofyear" or "day" or "weekday" => (long)(b.Date - a.Date).TotalDays,
        "week" => (long)((b.Date.AddDays(-(int)b.DayOfWeek) - a.Date.AddDays(-(int)a.DayOfWeek)).TotalDays / 7),
        "hour" => (long)(Trunc(b, TimeSpan.TicksPerHour) - Trunc(a, TimeSpan.TicksPerHour)) / TimeSpan.TicksPerHour,
        "minute" => (long)(Trunc(b, TimeSpan.TicksPerMinute) - Trunc(a, TimeSpan.TicksPerMinute)) / TimeSpan.TicksPerMinute,
        "second" => (long)(Trunc(b, TimeSpan.TicksPerSecond) - Trunc(a, TimeSpan.TicksPerSecond)) / TimeSpan.TicksPerSecond,
        _ => (long)(b - a).TotalMilliseconds,
    };

    static long Trunc(DateTime d, long unit) => d.Ticks / unit * unit;

    static long DatePart(string part, DateTime d) => Part(part) switch
    {
        "year" => d.Year,
        "quarter" => (d.Month - 1) / 3 + 1,
        "month" => d.Month,
        "dayofyear" => d.DayOfYear,
        "day" => d.Day,
        "week" => Inv.Calendar.GetWeekOfYear(d, CalendarWeekRule.FirstDay, DayOfWeek.Sunday),
        "weekday" => (int)d.DayOfWeek + 1,
        "hour" => d.Hour,
        "minute" => d.Minute,
        "second" => d.Second,
        _ => d.Millisecond,
    };

    // ---------- LIKE with SQL Server's wildcards, case- and accent-insensitive ----------

    static bool Like(string s, string pattern, char escape)
    {
        s = Fold(s); pattern = Fold(pattern);
        var memo = new Dictionary<(int, int), bool>();
        return Match(0, 0);

        bool Match(int si, int pi)
        {
            if (memo.TryGetValue((si, pi), out var m)) return m;
            bool r;
            if (pi == pattern.Length) r = si == s.Length;
            else
            {
                char pc = pattern[pi];
                if (escape != '\0' && pc == escape && pi + 1 < pattern.Length)
                    r = si < s.Length && s[si] == pattern[pi + 1] && Match(si + 1, pi + 2);
                else if (pc == '%') r = Match(si, pi + 1) || (si < s.Length && Match(si + 1, pi));
                else if (pc == '_') r = si < s.Length && Match(si + 1, pi + 1);
                else if (pc == '[' && pattern.IndexOf(']', pi + 1) > pi + 1)
                {
                    int close = pattern.IndexOf(']', pi + 1);
                    string set = pattern.Substring(pi + 1, close - pi - 1);
                    bool neg = set.StartsWith('^');
                    if (neg) set = set.Substring(1);
                    bool hit = false;
                    if (si < s.Length)
                        for (int k = 0; k < set.Length; k++)
                        {
                            if (k + 2 < set.Length && set[k + 1] == '-') { hit |= s[si] >= set[k] && s[si] <= set[k + 2]; k += 2; }
                            else hit |= s[si] == set[k];
                        }
                    r = si < s.Length && hit != neg && Match(si + 1, close + 1);
                }
                else r = si < s.Length && s[si] == pc && Match(si + 1, pi + 1);
            }
            memo[(si, pi)] = r;
            return r;
        }
    }

    static string Fold(string s)
    {
        var sb = new StringBuilder(s.Length);
        foreach (char ch in s.Normalize(NormalizationForm.FormD))
            if (CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark) sb.Append(char.ToUpperInvariant(ch));
        return sb.ToString();
    }
}

public static class Dates
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly string[] Formats =
    {
        "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd HH:mm",
        "yyyy-MM-ddTHH:mm", "yyyy-MM-dd", "yyyyMMdd", "yyyyMMdd HH:mm:ss", "yyyyMMdd HH:mm", "yyyy/MM/dd", "yyyy/MM/dd HH:mm:ss",
        "d/M/yyyy", "d/M/yyyy H:mm:ss", "d/M/yyyy H:mm", "d/M/yyyy H:mm:ss.FFF", "d/M/yy", "d/M/yy H:mm:ss", "d-M-yyyy", "d-M-yyyy H:mm:ss",
        "d-M-yyyy hh:mm:ss", "d.M.yyyy", "yyyy-MM-ddTHH:mm:ssK", "yyyy-MM-ddTHH:mm:ss.FFFFFFFK",
        "MMM d yyyy h:mmtt", "MMM d yyyy", "MMM  d yyyy h:mmtt", "MMM  d yyyy",
    };
    static readonly string[] FormatsMdy = { "M/d/yyyy", "M/d/yyyy H:mm:ss", "M/d/yyyy H:mm", "M/d/yy" };

    public static string Format(DateTime d) => d.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv);

    public static bool LooksLikeDate(string s) => s.Length >= 8 && char.IsDigit(s[0]) && (s[2] is '/' or '-' or '.' || s[4] is '-' or '/' || (s.Length == 8 && s.All(char.IsDigit)));

    /// <summary>Parses a date the way the project writes them: ISO, yyyyMMdd, or day first (dd/MM/yyyy); style 101 = month first.</summary>
    public static bool TryParse(object v, out DateTime d, int style = -1)
    {
        d = default;
        if (v is long or double)
        {
            d = new DateTime(1900, 1, 1).AddDays(v is long l ? l : (double)v);
            return true;
        }
        if (v is not string s) return false;
        s = s.Trim();
        if (s.Length == 0) { d = new DateTime(1900, 1, 1); return true; }
        if (style is 101 or 110 or 1 or 10 && DateTime.TryParseExact(s, FormatsMdy, Inv, DateTimeStyles.AllowWhiteSpaces, out d)) return true;
        if (DateTime.TryParseExact(s, Formats, Inv, DateTimeStyles.AllowWhiteSpaces, out d)) return true;
        return false;
    }

    public static DateTime Get(object v) => TryParse(v, out var d) ? d
        : throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");

    public static string Style(DateTime d, int style) => style switch
    {
        103 => d.ToString("dd/MM/yyyy", Inv),
        3 => d.ToString("dd/MM/yy", Inv),
        101 => d.ToString("MM/dd/yyyy", Inv),
        1 => d.ToString("MM/dd/yy", Inv),
        104 => d.ToString("dd.MM.yyyy", Inv),
        105 => d.ToString("dd-MM-yyyy", Inv),
        112 => d.ToString("yyyyMMdd", Inv),
        111 => d.ToString("yyyy/MM/dd", Inv),
        120 or 20 => d.ToString("yyyy-MM-dd HH:mm:ss", Inv),
        121 or 21 => d.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv),
        23 => d.ToString("yyyy-MM-dd", Inv),
        126 or 127 => d.ToString("yyyy-MM-ddTHH:mm:ss.fff", Inv),
        108 or 8 => d.ToString("HH:mm:ss", Inv),
        114 => d.ToString("HH:mm:ss:fff", Inv),
        _ => d.ToString("MMM d yyyy h:mmtt", Inv).PadLeft(0),
    };
}
