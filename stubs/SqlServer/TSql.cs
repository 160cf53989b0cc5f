// Part of the SQL Server stand-in (see Program.cs): turns the T-SQL the project's own queries use
// into SQLite's dialect, and no more: isnull, top n, with(nolock), convert(varchar, x[, 23]),
// string + (chosen per operand type from the schema, literals and parameters), substring, len,
// getdate(), @@identity, master..sysdatabases, dbo., @parameters in any case. CASE, scalar
// subqueries, joins, like, count/sum and [names] are SQLite's own.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// Translate tokenizes one batch, makes the one-for-one rewrites of Simple, and records table
    /// aliases from names that match the schema. It then rewrites convert calls and top clauses
    /// from the last token backwards, so that inner ones are done first, and turns + into || where
    /// Stringy finds text. It joins the tokens back with single spaces, none around dots. Column
    /// types come from the schema passed in, found through ColumnType and the alias map, and from
    /// the parameter values. MakeHints runs last on the rewritten tokens and adds one list per
    /// semicolon-separated statement to Hints and Unnamed, which accumulate on the instance across
    /// calls.
    /// </summary>
    internal enum TokKind { Ident, String, Number, Param, Op, LParen, RParen, Comma, Dot, Semi }

    internal class Tok
    {
        public TokKind Kind;
        public string Text;
        public Tok(TokKind k, string t) { Kind = k; Text = t; }
        public bool Is(string word) { return Kind == TokKind.Ident && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase); }
        public override string ToString() { return Text; }
    }

    internal class TSql
    {
        private static readonly HashSet<string> Keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "select", "from", "where", "and", "or", "not", "like", "as", "when", "then", "else", "end", "case", "on",
            "in", "is", "between", "order", "group", "by", "having", "set", "values", "join", "inner", "left", "right",
            "outer", "cross", "full", "union", "all", "distinct", "into", "insert", "update", "delete", "asc", "desc",
            "limit", "null", "exists", "top", "with" };
        private static readonly HashSet<string> TableHints = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "nolock", "readuncommitted", "rowlock", "updlock", "holdlock", "readcommitted", "paglock", "tablock" };
        private static readonly HashSet<string> TextFunctions = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "substr", "upper", "lower", "ltrim", "rtrim", "trim", "replace", "left", "right", "printf", "char", "nchar" };

        private readonly Dictionary<string, Dictionary<string, string>> schema;
        private readonly IDictionary<string, object> args;
        private readonly Dictionary<string, string> alias = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private List<Tok> t;

        /// <summary>Per statement, the declared type the SQL gives each leading select-list item (null: unknown).</summary>
        public List<List<string>> Hints = new List<List<string>>();
        /// <summary>Per statement, which leading select-list items are expressions without a name (SQL Server names them "").</summary>
        public List<List<bool>> Unnamed = new List<List<bool>>();
        public bool UsesSysdatabases;

        public TSql(Dictionary<string, Dictionary<string, string>> schema, IDictionary<string, object> args)
        {
            this.schema = schema; this.args = args;
        }

        public static List<Tok> Tokenize(string s)
        {
            List<Tok> r = new List<Tok>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < s.Length && s[i + 1] == '-') { while (i < s.Length && s[i] != '\n') i++; continue; }
                if (c == '/' && i + 1 < s.Length && s[i + 1] == '*') { int e = s.IndexOf("*/", i + 2); i = e < 0 ? s.Length : e + 2; continue; }
                // An N prefix is dropped, so Unicode and non-Unicode literals become the same
                // SQLite text.
                if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < s.Length && s[i + 1] == '\''))
                {
                    int j = c == '\'' ? i + 1 : i + 2;
                    StringBuilder b = new StringBuilder("'");
                    while (j < s.Length)
                    {
                        if (s[j] == '\'') { if (j + 1 < s.Length && s[j + 1] == '\'') { b.Append("''"); j += 2; continue; } break; }
                        b.Append(s[j]); j++;
                    }
                    b.Append('\'');
                    r.Add(new Tok(TokKind.String, b.ToString())); i = j + 1; continue;
                }
                // The name keeps its delimiters, which SQLite also accepts. A doubled ]] inside
                // brackets ends the name at the first ], whereas SQL Server reads it as one ].
                if (c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : '"';
                    int e = s.IndexOf(close, i + 1); if (e < 0) e = s.Length - 1;
                    r.Add(new Tok(TokKind.Ident, s.Substring(i, e - i + 1))); i = e + 1; continue;
                }
                if (char.IsLetter(c) || c == '_' || c == '#' || c == '@')
                {
                    int j = i + 1;
                    while (j < s.Length && (char.IsLetterOrDigit(s[j]) || s[j] == '_' || s[j] == '@' || s[j] == '#' || s[j] == '$')) j++;
                    string w = s.Substring(i, j - i);
                    r.Add(new Tok(c == '@' && !w.StartsWith("@@") ? TokKind.Param : TokKind.Ident, w)); i = j; continue;
                }
                // A number is only digits and dots, so an exponent such as 1e5 splits into 1 and
                // the name e5, while SQL Server reads it as a float.
                if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
                {
                    int j = i;
                    while (j < s.Length && (char.IsDigit(s[j]) || s[j] == '.')) j++;
                    r.Add(new Tok(TokKind.Number, s.Substring(i, j - i))); i = j; continue;
                }
                switch (c)
                {
                    case '(': r.Add(new Tok(TokKind.LParen, "(")); i++; continue;
                    case ')': r.Add(new Tok(TokKind.RParen, ")")); i++; continue;
                    case ',': r.Add(new Tok(TokKind.Comma, ",")); i++; continue;
                    case '.': r.Add(new Tok(TokKind.Dot, ".")); i++; continue;
                    case ';': r.Add(new Tok(TokKind.Semi, ";")); i++; continue;
                }
                string two = i + 1 < s.Length ? s.Substring(i, 2) : "";
                if (two == "<>" || two == "!=" || two == "<=" || two == ">=" || two == "||") { r.Add(new Tok(TokKind.Op, two)); i += 2; continue; }
                r.Add(new Tok(TokKind.Op, c.ToString())); i++;
            }
            return r;
        }

        public string Translate(string sql)
        {
            t = Tokenize(sql);
            Simple();
            for (int i = 0; i < t.Count - 1; i++)
                if (schema.ContainsKey(Bare(t[i])) && (i == 0 || t[i - 1].Kind != TokKind.Dot))
                {
                    int a = i + 1;
                    if (t[a].Is("as") && a + 1 < t.Count) a++;
                    if (t[a].Kind == TokKind.Ident && !Keywords.Contains(t[a].Text)) alias[Bare(t[a])] = Bare(t[i]);
                }
            for (int i = t.Count - 1; i >= 0; i--)
                if (t[i].Is("convert") && i + 1 < t.Count && t[i + 1].Kind == TokKind.LParen) Convert(i);
            for (int i = t.Count - 1; i >= 0; i--)
                if (t[i].Is("select")) Top(i);
            for (int i = 0; i < t.Count; i++)
                if (t[i].Kind == TokKind.Op && t[i].Text == "+")
                {
                    int l, r;
                    Segment(i, out l, out r);
                    // + becomes || only when its operand run shows text through a literal, a text
                    // parameter, a text column or a text function. Where nothing in the run shows
                    // text, as with two expressions of unknown type, it stays addition.
                    if (Stringy(l, r))
                        for (int k = l, d = 0; k <= r; k++)
                        {
                            if (t[k].Kind == TokKind.LParen) d++;
                            else if (t[k].Kind == TokKind.RParen) d--;
                            else if (d == 0 && t[k].Kind == TokKind.Op && t[k].Text == "+") t[k] = new Tok(TokKind.Op, "||");
                        }
                }
            MakeHints();
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < t.Count; i++)
            {
                if (i > 0 && t[i].Kind != TokKind.Dot && t[i - 1].Kind != TokKind.Dot) sb.Append(' ');
                sb.Append(t[i].Text);
            }
            return sb.ToString();
        }

        private static string Bare(Tok k)
        {
            string s = k.Text;
            if (s.Length > 1 && (s[0] == '[' || s[0] == '"')) s = s.Substring(1, s.Length - 2);
            return s.ToLowerInvariant();
        }

        /// <summary>One-for-one rewrites: hints, prefixes, function names, parameter case.</summary>
        private void Simple()
        {
            for (int i = 0; i < t.Count; i++)
            {
                Tok k = t[i];
                if (k.Is("with") && i + 3 < t.Count && t[i + 1].Kind == TokKind.LParen && TableHints.Contains(t[i + 2].Text) && t[i + 3].Kind == TokKind.RParen)
                { t.RemoveRange(i, 4); i--; continue; }
                if (k.Kind == TokKind.Ident && i + 2 < t.Count && t[i + 1].Kind == TokKind.Dot && t[i + 2].Kind == TokKind.Dot)
                { t.RemoveRange(i, 3); i--; continue; }
                if ((k.Is("master") || k.Is("dbo")) && i + 1 < t.Count && t[i + 1].Kind == TokKind.Dot && (i == 0 || t[i - 1].Kind != TokKind.Dot))
                { t.RemoveRange(i, 2); i--; continue; }
                if (k.Is("sysdatabases")) UsesSysdatabases = true;
                bool call = i + 1 < t.Count && t[i + 1].Kind == TokKind.LParen;
                if (call && k.Is("isnull")) t[i] = new Tok(TokKind.Ident, "ifnull");
                else if (call && k.Is("substring")) t[i] = new Tok(TokKind.Ident, "substr");
                else if (call && k.Is("len")) t[i] = new Tok(TokKind.Ident, "length");
                else if (call && k.Is("scope_identity")) t[i] = new Tok(TokKind.Ident, "last_insert_rowid");
                else if (k.Is("@@identity")) { t.RemoveAt(i); t.InsertRange(i, Tokenize("last_insert_rowid()")); }
                else if (call && k.Is("getdate") && i + 2 < t.Count && t[i + 2].Kind == TokKind.RParen)
                { t.RemoveRange(i, 3); t.InsertRange(i, Tokenize("strftime('%Y-%m-%d %H:%M:%f','now','localtime')")); }
                else if (k.Kind == TokKind.Param) t[i] = new Tok(TokKind.Param, k.Text.ToLowerInvariant());
            }
        }

        private int Close(int open)
        {
            int d = 0;
            for (int k = open; k < t.Count; k++)
            {
                if (t[k].Kind == TokKind.LParen) d++;
                else if (t[k].Kind == TokKind.RParen && --d == 0) return k;
            }
            return t.Count - 1;
        }

        private List<List<Tok>> Args(int open, int close)
        {
            List<List<Tok>> a = new List<List<Tok>> { new List<Tok>() };
            for (int k = open + 1, d = 0; k < close; k++)
            {
                if (t[k].Kind == TokKind.LParen) d++;
                if (t[k].Kind == TokKind.RParen) d--;
                if (d == 0 && t[k].Kind == TokKind.Comma) { a.Add(new List<Tok>()); continue; }
                a[a.Count - 1].Add(t[k]);
            }
            return a;
        }

        /// <summary>convert(type, x[, style]): to text (style 23 = yyyy-mm-dd), integer, real; dates stay text.</summary>
        private void Convert(int i)
        {
            int close = Close(i + 1);
            List<List<Tok>> a = Args(i + 1, close);
            if (a.Count < 2 || a[0].Count == 0) return;
            string type = a[0][0].Text.ToLowerInvariant();
            List<Tok> x = a[1];
            string style = a.Count > 2 && a[2].Count == 1 ? a[2][0].Text : null;
            string xs = string.Join(" ", x.Select(k => k.Text)).Replace(" . ", ".");
            string rep;
            if (type.Contains("char") || type.Contains("text"))
            {
                string decl = x.Count == 1 || (x.Count == 3 && x[1].Kind == TokKind.Dot) ? ColumnType(x, 0) : null;
                int scale;
                // Only styles 23 and 120 are honoured, by cutting the text to 10 or 19 characters.
                // Any other style is ignored and the value is cast as it is stored.
                if (style == "23") rep = "substr(" + xs + ",1,10)";
                else if (style == "120") rep = "substr(" + xs + ",1,19)";
                else if (decl != null && IsDecimal(decl, out scale)) rep = "printf('%." + scale + "f'," + xs + ")";
                else rep = "cast(" + xs + " as text)";
            }
            else if (type.Contains("int") || type == "bit") rep = "cast(" + xs + " as integer)";
            else if (type == "decimal" || type == "numeric" || type.Contains("money") || type == "float" || type == "real") rep = "cast(" + xs + " as real)";
            else rep = "(" + xs + ")";
            t.RemoveRange(i, close - i + 1);
            t.InsertRange(i, Tokenize(rep));
        }

        /// <summary>select [distinct] top n … → select [distinct] … limit n (at the end of that select).</summary>
        private void Top(int i)
        {
            int p = i + 1;
            if (p < t.Count && t[p].Is("distinct")) p++;
            if (p + 1 >= t.Count || !t[p].Is("top")) return;
            int len; string n;
            // The count is the single token after top or after its parenthesis. PERCENT and WITH
            // TIES are not read.
            if (t[p + 1].Kind == TokKind.LParen && p + 3 < t.Count) { n = t[p + 2].Text; len = 4; }
            else { n = t[p + 1].Text; len = 2; }
            t.RemoveRange(p, len);
            int e = p;
            for (int d = 0; e < t.Count; e++)
            {
                if (t[e].Kind == TokKind.LParen) d++;
                else if (t[e].Kind == TokKind.RParen) { if (d == 0) break; d--; }
                else if (d == 0 && (t[e].Kind == TokKind.Semi || t[e].Is("union"))) break;
            }
            t.InsertRange(e, new[] { new Tok(TokKind.Ident, "limit"), new Tok(TokKind.Number, n) });
        }

        private bool Delimiter(Tok k)
        {
            if (k.Kind == TokKind.Comma || k.Kind == TokKind.Semi) return true;
            if (k.Kind == TokKind.Op) return k.Text == "=" || k.Text == "<>" || k.Text == "!=" || k.Text == "<" || k.Text == ">" || k.Text == "<=" || k.Text == ">=";
            return k.Kind == TokKind.Ident && Keywords.Contains(k.Text);
        }

        /// <summary>The operand run around t[i] at its own depth, between delimiters.</summary>
        private void Segment(int i, out int l, out int r)
        {
            l = i; r = i;
            for (int k = i - 1, d = 0; k >= 0; k--)
            {
                if (t[k].Kind == TokKind.RParen) d++;
                else if (t[k].Kind == TokKind.LParen) { if (d == 0) break; d--; }
                else if (d == 0 && Delimiter(t[k])) break;
                l = k;
            }
            for (int k = i + 1, d = 0; k < t.Count; k++)
            {
                if (t[k].Kind == TokKind.LParen) d++;
                else if (t[k].Kind == TokKind.RParen) { if (d == 0) break; d--; }
                else if (d == 0 && Delimiter(t[k])) break;
                r = k;
            }
        }

        private static bool IsText(string decl)
        {
            return decl != null && (decl.Contains("char") || decl.Contains("text") || decl.Contains("clob"));
        }

        private static bool IsDecimal(string decl, out int scale)
        {
            scale = 0;
            if (decl == null || !(decl.StartsWith("decimal") || decl.StartsWith("numeric") || decl.Contains("money"))) return false;
            scale = decl.Contains("money") ? 4 : 0;
            int c = decl.IndexOf(',');
            if (c > 0) int.TryParse(decl.Substring(c + 1).TrimEnd(')', ' '), out scale);
            return true;
        }

        /// <summary>Declared type of the column named at t[k] (k: a bare name, or Table/alias . name), or null.</summary>
        private string ColumnType(IList<Tok> s, int k)
        {
            string table = null, col;
            if (k + 2 < s.Count && s[k + 1].Kind == TokKind.Dot) { table = Bare(s[k]); col = Bare(s[k + 2]); }
            else col = Bare(s[k]);
            Dictionary<string, string> cols;
            string decl;
            if (table != null)
            {
                string real;
                if (alias.TryGetValue(table, out real)) table = real;
                if (schema.TryGetValue(table, out cols) && cols.TryGetValue(col, out decl)) return decl;
            }
            // An unqualified name, or one whose table is not found, takes the type of the first
            // table in the schema that has such a column, whereas SQL Server resolves it against
            // the tables of the query.
            foreach (Dictionary<string, string> c in schema.Values)
                if (c.TryGetValue(col, out decl)) return decl;
            return null;
        }

        /// <summary>Whether the expression t[l..r] (at its own depth) yields text.</summary>
        private bool Stringy(int l, int r)
        {
            for (int k = l; k <= r; k++)
            {
                Tok x = t[k];
                if (x.Kind == TokKind.String) return true;
                if (x.Kind == TokKind.Param)
                {
                    object v;
                    if (args != null && args.TryGetValue(x.Text.TrimStart('@'), out v) && (v is string || v is char)) return true;
                    continue;
                }
                if (x.Kind == TokKind.LParen)
                {
                    int c = Close(k);
                    bool fn = k > l && t[k - 1].Kind == TokKind.Ident;
                    if (!fn)
                    {
                        int end = c - 1;
                        if (t[k + 1].Is("select"))
                            for (int m = k + 2, d = 0; m < c; m++)
                            {
                                if (t[m].Kind == TokKind.LParen) d++; else if (t[m].Kind == TokKind.RParen) d--;
                                else if (d == 0 && (t[m].Kind == TokKind.Comma || t[m].Is("from"))) { end = m - 1; break; }
                            }
                        if (Stringy(t[k + 1].Is("select") ? k + 2 : k + 1, end)) return true;
                    }
                    k = c;
                    continue;
                }
                if (x.Kind != TokKind.Ident || Keywords.Contains(x.Text)) continue;
                if (k + 1 < t.Count && t[k + 1].Kind == TokKind.LParen)
                {
                    int c = Close(k + 1);
                    if (TextFunctions.Contains(x.Text)) return true;
                    if (x.Is("cast") && t.Skip(k + 1).Take(c - k).Any(y => y.Is("text") || y.Text.ToLowerInvariant().Contains("char"))) return true;
                    if (x.Is("ifnull") || x.Is("coalesce") || x.Is("max") || x.Is("min"))
                    {
                        int e = c - 1;
                        for (int m = k + 2, d = 0; m < c; m++)
                        {
                            if (t[m].Kind == TokKind.LParen) d++; else if (t[m].Kind == TokKind.RParen) d--;
                            else if (d == 0 && t[m].Kind == TokKind.Comma) { e = m - 1; break; }
                        }
                        if (Stringy(k + 2, e)) return true;
                    }
                    k = c;
                    continue;
                }
                if (IsText(ColumnType(t, k))) return true;
                if (k + 2 < t.Count && t[k + 1].Kind == TokKind.Dot) k += 2;
            }
            return false;
        }

        /// <summary>Types the select list of each statement's outer select gives, for columns SQLite leaves untyped.</summary>
        private void MakeHints()
        {
            int s = 0;
            while (s < t.Count)
            {
                int e = s;
                while (e < t.Count && t[e].Kind != TokKind.Semi) e++;
                List<string> h = new List<string>();
                List<bool> u = new List<bool>();
                if (s < e && t[s].Is("select"))
                {
                    int a = s + 1;
                    if (a < e && t[a].Is("distinct")) a++;
                    for (int k = a, d = 0; k <= e; k++)
                    {
                        bool end = k == e;
                        if (!end)
                        {
                            if (t[k].Kind == TokKind.LParen) d++;
                            else if (t[k].Kind == TokKind.RParen) d--;
                            end = d == 0 && (t[k].Kind == TokKind.Comma || t[k].Is("from"));
                        }
                        if (!end) continue;
                        int b = k - 1;
                        if (b - 1 >= a && t[b - 1].Is("as")) b -= 2;
                        else if (b > a && t[b].Kind == TokKind.Ident && !Keywords.Contains(t[b].Text) && (t[b - 1].Kind == TokKind.RParen || t[b - 1].Kind == TokKind.Ident || t[b - 1].Kind == TokKind.String || t[b - 1].Kind == TokKind.Number)) b--;
                        if (t[b].Text == "*" && (b == a || t[b - 1].Kind == TokKind.Dot)) break;
                        h.Add(b < a ? null : Stringy(a, b) ? "nvarchar" : ItemType(a, b));
                        u.Add(b == k - 1 && !(b == a && t[a].Kind == TokKind.Ident) && !(b == a + 2 && t[a + 1].Kind == TokKind.Dot));
                        a = k + 1;
                        if (k == e || t[k].Is("from")) break;
                    }
                }
                Hints.Add(h);
                Unnamed.Add(u);
                s = e + 1;
            }
        }

        private string ItemType(int a, int b)
        {
            if (t[a].Is("count") || t[a].Is("length")) return "int";
            object v;
            if (a == b && t[a].Kind == TokKind.Param && args != null && args.TryGetValue(t[a].Text.TrimStart('@'), out v) && v != null)
            {
                if (v is decimal) return "decimal(38," + ((decimal.GetBits((decimal)v)[3] >> 16) & 0xFF) + ")";
                if (v is DateTime) return "datetime";
                if (v is bool) return "bit";
                if (v is long) return "bigint";
                if (v is int) return "int";
                if (v is short) return "smallint";
                if (v is byte) return "tinyint";
                if (v is double || v is float) return "float";
                if (v is byte[]) return "varbinary";
            }
            for (int k = a; k <= b; k++)
                if (t[k].Kind == TokKind.Ident && !Keywords.Contains(t[k].Text) && !(k + 1 < t.Count && t[k + 1].Kind == TokKind.LParen) && (k == 0 || t[k - 1].Kind != TokKind.Dot))
                {
                    if (k > a && t[k - 1].Is("select")) continue;
                    string d = ColumnType(t, k);
                    if (d != null) return d;
                }
            return null;
        }
    }
}
