// T-SQL to SQLite, for the SQL Server stand-in: only what the MDAS SQL and SqlCommandBuilder use.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

public class Translator
{
    /// <summary>How datetime values are kept in SQLite: text that sorts and compares as dates do.</summary>
    public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";

    readonly HashSet<string> dateColumns;

    public Translator(HashSet<string> dateColumns) { this.dateColumns = dateColumns; }

    /// <summary>Knows the datetime columns of the database, to compare them with date literals.</summary>
    public static Translator FromDatabase(string connectionString)
    {
        var columns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        using var connection = new SqliteConnection(connectionString);
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = "select p.name, p.type from sqlite_master m join pragma_table_info(m.name) p where m.type = 'table'";
        using var reader = command.ExecuteReader();
        while (reader.Read())
            if (reader.GetString(1).StartsWith("date", StringComparison.OrdinalIgnoreCase)) columns.Add(reader.GetString(0));
        return new Translator(columns);
    }

    /// <summary>Splits a script at the semicolons that stand outside quotes and brackets.</summary>
    public static List<string> SplitStatements(string sql)
    {
        var statements = new List<string>();
        var current = new StringBuilder();
        char quote = '\0';
        foreach (char c in sql)
        {
            if (quote != '\0') { if (c == quote) quote = '\0'; }
            else if (c == '\'' || c == '"') quote = c;
            else if (c == '[') quote = ']';
            else if (c == ';')
            {
                if (current.ToString().Trim().Length > 0) statements.Add(current.ToString().Trim());
                current.Clear();
                continue;
            }
            current.Append(c);
        }
        if (current.ToString().Trim().Length > 0) statements.Add(current.ToString().Trim());
        return statements;
    }

    /// <summary>CREATE TABLE in T-SQL to SQLite: no dbo., no (max), GUIDs compared without case.</summary>
    public static string TranslateDdl(string sql)
    {
        sql = Regex.Replace(sql, @"\bdbo\.", "", RegexOptions.IgnoreCase);
        sql = Regex.Replace(sql, @"\(\s*max\s*\)", "", RegexOptions.IgnoreCase);
        sql = Regex.Replace(sql, @"\buniqueidentifier\b", "uniqueidentifier COLLATE NOCASE", RegexOptions.IgnoreCase);
        return sql;
    }

    /// <summary>
    /// Rewrites one statement: dbo. prefixes, isnull, getdate(), convert(varchar(10), x, 111),
    /// string +, TOP n, DELETE without FROM, nested join / ON order, and datetime columns
    /// compared with date literals.
    /// </summary>
    public string Translate(string sql)
    {
        var parts = Split(sql);
        for (int i = 0; i < parts.Count; i++)
        {
            if (parts[i].Quoted) continue;
            string text = parts[i].Text;
            text = Regex.Replace(text, @"\[?\bdbo\b\]?\.", "", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"\bisnull\s*\(", "ifnull(", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"\bgetdate\s*\(\s*\)", "strftime('%Y-%m-%d %H:%M:%f','now','localtime')", RegexOptions.IgnoreCase);
            // Every + outside quotes becomes ||, so 1 + 2 gives the text '12' here rather than the
            // 3 that SQL Server returns.
            text = text.Replace("+", "||");
            parts[i] = new Part(text, false);
        }
        sql = string.Concat(parts.Select(p => p.Text));
        sql = ConvertStyle111(sql);
        sql = NormalizeDateLiterals(sql);

        var top = Regex.Match(sql, @"^\s*select\s+(distinct\s+)?top\s+(\d+)\s+", RegexOptions.IgnoreCase);
        if (top.Success)
            sql = "select " + top.Groups[1].Value + sql.Substring(top.Length) + " LIMIT " + top.Groups[2].Value;
        sql = Regex.Replace(sql, @"^\s*delete\s+(?!from\b)", "DELETE FROM ", RegexOptions.IgnoreCase);
        return RewriteJoins(sql);
    }

    record struct Part(string Text, bool Quoted);

    /// <summary>The statement cut into quoted literals / bracketed names and the text between them.</summary>
    static List<Part> Split(string sql)
    {
        var parts = new List<Part>();
        var current = new StringBuilder();
        char quote = '\0';
        foreach (char c in sql)
        {
            if (quote == '\0' && (c == '\'' || c == '['))
            {
                parts.Add(new Part(current.ToString(), false));
                current.Clear();
                quote = c == '[' ? ']' : '\'';
                current.Append(c);
            }
            else if (quote != '\0' && c == quote)
            {
                current.Append(c);
                parts.Add(new Part(current.ToString(), true));
                current.Clear();
                quote = '\0';
            }
            else current.Append(c);
        }
        parts.Add(new Part(current.ToString(), quote != '\0'));
        return parts;
    }

    /// <summary>convert(varchar(n), x, 111) gives yyyy/mm/dd.</summary>
    static string ConvertStyle111(string sql)
    {
        while (true)
        {
            var m = Regex.Match(sql, @"\bconvert\s*\(\s*n?varchar\s*\(\s*\d+\s*\)\s*,", RegexOptions.IgnoreCase);
            if (!m.Success) return sql;
            int depth = 0, end = m.Index + m.Length, comma = -1;
            for (; end < sql.Length; end++)
            {
                if (sql[end] == '(') depth++;
                else if (sql[end] == ')') { if (depth == 0) break; depth--; }
                else if (sql[end] == ',' && depth == 0) comma = end;
            }
            string value = sql.Substring(m.Index + m.Length, (comma < 0 ? end : comma) - m.Index - m.Length).Trim();
            string style = comma < 0 ? "" : sql.Substring(comma + 1, end - comma - 1).Trim();
            // Only style 111 is honoured. For any other style, or none, the value is cast to text
            // at full length, whereas SQL Server cuts it to n characters and formats it by the
            // style.
            string replacement = style == "111" ? $"replace(substr({value}, 1, 10), '-', '/')" : $"cast({value} as text)";
            sql = sql.Substring(0, m.Index) + replacement + sql.Substring(end + 1);
        }
    }

    /// <summary>A datetime column compared with a date literal: the literal in the stored form.</summary>
    string NormalizeDateLiterals(string sql)
    {
        return Regex.Replace(sql, @"\b([A-Za-z_][A-Za-z0-9_]*)\s*(=|<>|<=|>=|<|>)\s*'([^']*)'", m =>
        {
            if (!dateColumns.Contains(m.Groups[1].Value) || !TryParseDate(m.Groups[3].Value, out DateTime date)) return m.Value;
            return $"{m.Groups[1].Value} {m.Groups[2].Value} '{date.ToString(DateFormat, CultureInfo.InvariantCulture)}'";
        });
    }

    public static bool TryParseDate(string text, out DateTime date)
    {
        string[] formats = { DateFormat, "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd", "yyyy/MM/dd", "yyyy/MM/dd HH:mm:ss", "yyyyMMdd", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ss.FFFFFFF" };
        return DateTime.TryParseExact(text.Trim(), formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
    }

    static readonly Regex JoinWord = new(@"\b(?:(?:left|right|full)\s+(?:outer\s+)?|inner\s+|cross\s+)?join\b|\bon\b", RegexOptions.IgnoreCase);
    static readonly Regex ClauseEnd = new(@"\b(where|group\s+by|order\s+by|having|limit)\b", RegexOptions.IgnoreCase);

    /// <summary>
    /// "A RIGHT JOIN B LEFT JOIN C ON x ON y": each ON closes the nearest open join. SQLite wants
    /// the inner join in parentheses: "A RIGHT JOIN (B LEFT JOIN C ON x) ON y".
    /// </summary>
    static string RewriteJoins(string sql)
    {
        var masked = Mask(sql);
        var from = Regex.Match(masked, @"\bfrom\b", RegexOptions.IgnoreCase);
        if (!from.Success) return sql;
        int start = from.Index + from.Length;
        var end = ClauseEnd.Match(masked, start);
        int stop = end.Success ? end.Index : masked.Length;
        string clause = sql.Substring(start, stop - start), maskedClause = masked.Substring(start, stop - start);
        if (!Regex.IsMatch(maskedClause, @"\bjoin\b", RegexOptions.IgnoreCase)) return sql;

        var tokens = new List<(string Text, bool Keyword)>();
        int position = 0;
        foreach (Match m in JoinWord.Matches(maskedClause))
        {
            tokens.Add((clause.Substring(position, m.Index - position).Trim(), false));
            tokens.Add((clause.Substring(m.Index, m.Length), true));
            position = m.Index + m.Length;
        }
        tokens.Add((clause.Substring(position).Trim(), false));
        int index = 0;
        string rewritten = ParseJoins(tokens, ref index, nested: false);
        return sql.Substring(0, start) + " " + rewritten + " " + sql.Substring(stop);
    }

    static bool IsOn((string Text, bool Keyword) token) => token.Keyword && token.Text.Equals("on", StringComparison.OrdinalIgnoreCase);

    static string ParseJoins(List<(string Text, bool Keyword)> tokens, ref int index, bool nested)
    {
        string left = tokens[index++].Text;
        while (index < tokens.Count && tokens[index].Keyword && !IsOn(tokens[index]))
        {
            string op = tokens[index++].Text;
            int before = index;
            string right = ParseJoins(tokens, ref index, nested: true);
            if (index - before > 1) right = "(" + right + ")";
            string condition = "";
            if (index < tokens.Count && IsOn(tokens[index]))
            {
                index++;
                condition = " ON " + tokens[index++].Text;
            }
            left = left + " " + op + " " + right + condition;
            if (nested && index < tokens.Count && IsOn(tokens[index])) break;
        }
        return left;
    }

    /// <summary>The statement with its quoted literals blanked out, for searching keywords.</summary>
    static string Mask(string sql)
    {
        var chars = sql.ToCharArray();
        char quote = '\0';
        for (int i = 0; i < chars.Length; i++)
        {
            if (quote != '\0') { if (chars[i] == quote) quote = '\0'; else chars[i] = ' '; }
            else if (chars[i] == '\'') quote = '\'';
            else if (chars[i] == '[') quote = ']';
        }
        return new string(chars);
    }
}
