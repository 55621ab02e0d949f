// Stand-in for SQL Server: runs one T-SQL batch on PostgreSQL. DECLARE, SET, IF/ELSE,
// BEGIN/END, SELECT @v = ..., @@ROWCOUNT and output parameters are interpreted here; every other
// statement is rewritten into PostgreSQL's SQL and sent with its variables as typed parameters.
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using Npgsql;
using NpgsqlTypes;

namespace System.Data.SqlClient
{
    internal sealed class TSqlBatch
    {
        /// <summary>
        /// Only these words end a statement that lacks ';', so a following WHILE, EXEC, RETURN or
        /// PRINT is read as part of the statement before it, unlike T-SQL.
        /// </summary>
        private static readonly string[] StatementStarts =
            { "SELECT", "INSERT", "UPDATE", "DELETE", "DECLARE", "SET", "IF", "BEGIN", "END", "ELSE", "CREATE", "DROP" };

        private readonly NpgsqlConnection _connection;
        private readonly SqlParameterCollection _parameters;
        private readonly Dictionary<string, Variable> _variables = new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);
        private long _rowCount;

        public TSqlBatch(NpgsqlConnection connection, SqlParameterCollection parameters)
        {
            _connection = connection;
            _parameters = parameters;
        }

        /// <summary>
        /// The result sets of the batch's plain SELECTs, in order.
        /// </summary>
        public List<DataTable> Results { get; } = new List<DataTable>();

        /// <summary>
        /// Rows touched by the batch's INSERT, UPDATE and DELETE statements; -1 when there were none.
        /// </summary>
        public int RecordsAffected { get; private set; } = -1;

        public void Execute(string text)
        {
            foreach (SqlParameter parameter in _parameters)
            {
                var output = parameter.Direction == ParameterDirection.Output;
                // A NULL input is sent untyped, so that the server takes the type its place needs.
                var type = !output && (parameter.Value == null || parameter.Value is DBNull) ? NpgsqlDbType.Unknown : ToNpgsql(parameter.SqlDbType);
                var value = output ? DBNull.Value : ToValue(parameter.Value, type);
                _variables[VariableName(parameter.ParameterName)] = new Variable { Type = type, Value = value };
            }

            var parser = new Parser(Lex(text));
            while (!parser.AtEnd)
            {
                Run(parser.Statement());
            }

            foreach (SqlParameter parameter in _parameters)
            {
                if (parameter.Direction != ParameterDirection.Input)
                {
                    parameter.Value = _variables[VariableName(parameter.ParameterName)].Value;
                }
            }
        }

        /// <summary>
        /// Byte, Int16, Double, Single, Guid and byte[] values all fall to NVarChar here, unlike
        /// SqlClient, which infers TinyInt, SmallInt, Float, Real, UniqueIdentifier and VarBinary.
        /// </summary>
        public static SqlDbType InferSqlDbType(object value)
        {
            switch (value == null ? TypeCode.Empty : Convert.GetTypeCode(value))
            {
                case TypeCode.Int64: return SqlDbType.BigInt;
                case TypeCode.Int32: return SqlDbType.Int;
                case TypeCode.Boolean: return SqlDbType.Bit;
                case TypeCode.Decimal: return SqlDbType.Decimal;
                case TypeCode.DateTime: return SqlDbType.DateTime;
                default: return SqlDbType.NVarChar;
            }
        }

        private static string VariableName(string name)
        {
            return name.StartsWith("@") ? name : "@" + name;
        }

        /// <summary>
        /// Types not listed, such as SmallInt, Float, Date, DateTime2 or UniqueIdentifier, are
        /// bound as text.
        /// </summary>
        private static NpgsqlDbType ToNpgsql(SqlDbType type)
        {
            switch (type)
            {
                case SqlDbType.BigInt: return NpgsqlDbType.Bigint;
                case SqlDbType.Int: return NpgsqlDbType.Integer;
                case SqlDbType.Bit: return NpgsqlDbType.Boolean;
                case SqlDbType.Money:
                case SqlDbType.Decimal: return NpgsqlDbType.Numeric;
                case SqlDbType.DateTime: return NpgsqlDbType.Timestamp;
                default: return NpgsqlDbType.Text;
            }
        }

        /// <summary>
        /// The value as the .NET type that SQL Server gives for the type; enums become numbers.
        /// </summary>
        private static object ToValue(object value, NpgsqlDbType type)
        {
            if (value == null || value is DBNull)
            {
                return DBNull.Value;
            }
            switch (type)
            {
                case NpgsqlDbType.Bigint: return Convert.ToInt64(value);
                case NpgsqlDbType.Integer: return Convert.ToInt32(value);
                case NpgsqlDbType.Boolean: return Convert.ToBoolean(value);
                case NpgsqlDbType.Numeric: return Convert.ToDecimal(value);
                case NpgsqlDbType.Timestamp: return Convert.ToDateTime(value);
                default: return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        #region Running

        private void Run(Statement statement)
        {
            switch (statement.Kind)
            {
                case StatementKind.Block:
                    statement.Body.ForEach(Run);
                    break;

                case StatementKind.If:
                    // A NULL condition is not true, as in T-SQL.
                    if (Query(Prepend("SELECT", statement.Tokens)).Rows[0][0] is true)
                    {
                        Run(statement.Then);
                    }
                    else if (statement.Else != null)
                    {
                        Run(statement.Else);
                    }
                    break;

                case StatementKind.Declare:
                    // Only the first variable of a DECLARE is made, and any '= value' after its
                    // type is ignored so that it starts NULL, whereas T-SQL declares each listed
                    // variable with its initial value; a type that is not a SqlDbType name, such
                    // as numeric, becomes text.
                    if (!Enum.TryParse(statement.Tokens[0].Text, true, out SqlDbType declared))
                    {
                        declared = SqlDbType.NVarChar;
                    }
                    _variables[statement.Name] = new Variable { Type = ToNpgsql(declared), Value = DBNull.Value };
                    break;

                case StatementKind.Set:
                    Assign(statement.Name, Query(Prepend("SELECT", statement.Tokens)).Rows[0][0]);
                    _rowCount = 1;
                    break;

                default:
                    RunSql(statement.Tokens);
                    break;
            }
        }

        private void RunSql(List<Token> tokens)
        {
            if (!tokens[0].Is("SELECT"))
            {
                int count;
                using (var command = Command(tokens))
                {
                    count = command.ExecuteNonQuery();
                }
                _rowCount = count;
                if (tokens[0].Is("INSERT") || tokens[0].Is("UPDATE") || tokens[0].Is("DELETE"))
                {
                    RecordsAffected = Math.Max(RecordsAffected, 0) + count;
                }
                return;
            }

            var start = !tokens[1].Is("TOP") ? 1 : tokens[2].IsSymbol("(") ? MatchParen(tokens, 2) + 1 : 3;
            if (tokens[start].Kind != TokenKind.Variable || !tokens[start + 1].IsSymbol("="))
            {
                var result = Query(tokens);
                Results.Add(result);
                _rowCount = result.Rows.Count;
                return;
            }

            // SELECT @a = x, @b = y FROM ...: the last row sets the variables; no row leaves them.
            var from = IndexAtDepthZero(tokens, start, t => t.Is("FROM"));
            var names = new List<string>();
            var select = tokens.Take(start).ToList();
            foreach (var item in Split(tokens, start, from, t => t.IsSymbol(",")))
            {
                names.Add(item[0].Text);
                if (select.Count > start)
                {
                    select.Add(Token.Symbol(","));
                }
                select.AddRange(item.Skip(2));
            }
            select.AddRange(tokens.Skip(from));

            var rows = Query(select);
            if (rows.Rows.Count > 0)
            {
                var last = rows.Rows[rows.Rows.Count - 1];
                for (var i = 0; i < names.Count; i++)
                {
                    Assign(names[i], last[i]);
                }
            }
            _rowCount = rows.Rows.Count;
        }

        private void Assign(string name, object value)
        {
            var variable = Lookup(name);
            variable.Value = ToValue(value, variable.Type);
        }

        private Variable Lookup(string name)
        {
            if (!_variables.TryGetValue(name, out var variable))
            {
                // Errors here and in Parser are InvalidOperationException, not the SqlException
                // that SqlClient throws.
                throw new InvalidOperationException("Must declare the scalar variable \"" + name + "\".");
            }
            return variable;
        }

        private DataTable Query(List<Token> tokens)
        {
            using (var command = Command(tokens))
            using (var reader = command.ExecuteReader())
            {
                var table = new DataTable();
                for (var i = 0; i < reader.FieldCount; i++)
                {
                    // Unquoted names, bracketed ones included, come back lowercased by PostgreSQL,
                    // and an unnamed expression gets a name PostgreSQL makes up, where SQL Server
                    // keeps the written case and gives an empty name; a repeated name gains
                    // underscores, e.g. id, id_, id__.
                    var name = reader.GetName(i);
                    while (table.Columns.Contains(name))
                    {
                        name += "_";
                    }
                    table.Columns.Add(name, reader.GetFieldType(i));
                }
                var values = new object[reader.FieldCount];
                while (reader.Read())
                {
                    reader.GetValues(values);
                    table.Rows.Add(values);
                }
                return table;
            }
        }

        private NpgsqlCommand Command(List<Token> tokens)
        {
            var command = new NpgsqlCommand { Connection = _connection };
            command.CommandText = Render(Translate(tokens), command.Parameters);
            return command;
        }

        #endregion

        #region Translating

        /// <summary>
        /// Rewrites one statement into PostgreSQL's SQL; variables stay as tokens until rendered.
        /// </summary>
        private static List<Token> Translate(List<Token> tokens)
        {
            if (tokens[0].Is("SELECT"))
            {
                tokens = TranslateSelect(tokens);
            }
            else if (tokens[0].Is("DELETE") && tokens[1].Is("TOP"))
            {
                // DELETE TOP(n) FROM t WHERE c: the rows of t whose ctid the first n of the query pick.
                var close = MatchParen(tokens, 2);
                var limit = tokens.GetRange(3, close - 3);
                var table = tokens[close + 2];
                var rest = tokens.Skip(close + 3);
                tokens = Words("DELETE FROM").Append(table).Concat(Words("WHERE ctid IN")).Append(Token.Symbol("("))
                    .Concat(Words("SELECT ctid FROM")).Append(table).Concat(rest).Append(Token.Word("LIMIT"))
                    .Concat(limit).Append(Token.Symbol(")")).ToList();
            }
            else if (tokens[0].Is("CREATE") && tokens[1].Is("TABLE"))
            {
                // CREATE TABLE skips Rewrite, so a dbo. prefix, a GETDATE() default or IDENTITY
                // reaches PostgreSQL as written.
                return TranslateTable(tokens);
            }
            else if (tokens[0].Is("CREATE") && tokens[1].Is("FUNCTION"))
            {
                return TranslateFunction(Rewrite(tokens));
            }
            return Rewrite(tokens);
        }

        /// <summary>
        /// TOP n becomes LIMIT n, and a select item "alias = expr" becomes "expr AS alias".
        /// </summary>
        private static List<Token> TranslateSelect(List<Token> tokens)
        {
            var output = new List<Token>();
            List<Token> limit = null;
            var i = 0;
            while (i < tokens.Count)
            {
                output.Add(tokens[i]);
                if (!tokens[i].Is("SELECT"))
                {
                    i = tokens[i].IsSymbol("(") ? AppendThrough(tokens, i, output) : i + 1;
                    continue;
                }
                i++;
                if (tokens[i].Is("TOP"))
                {
                    var end = tokens[i + 1].IsSymbol("(") ? MatchParen(tokens, i + 1) + 1 : i + 2;
                    limit = tokens.GetRange(i + 1, end - i - 1);
                    i = end;
                }
                var listEnd = IndexAtDepthZero(tokens, i, t => t.Is("FROM") || t.Is("UNION"));
                var first = true;
                foreach (var item in Split(tokens, i, listEnd, t => t.IsSymbol(",")))
                {
                    if (!first)
                    {
                        output.Add(Token.Symbol(","));
                    }
                    first = false;
                    if (item.Count > 2 && item[0].Kind == TokenKind.Word && item[1].IsSymbol("="))
                    {
                        output.AddRange(item.Skip(2));
                        output.Add(Token.Word("AS"));
                        output.Add(item[0]);
                    }
                    else
                    {
                        output.AddRange(item);
                    }
                }
                i = listEnd;
            }
            if (limit != null)
            {
                output.Add(Token.Word("LIMIT"));
                output.AddRange(limit);
            }
            return output;
        }

        private static int AppendThrough(List<Token> tokens, int open, List<Token> output)
        {
            var close = MatchParen(tokens, open);
            output.AddRange(tokens.GetRange(open + 1, close - open));
            return close + 1;
        }

        /// <summary>
        /// Column types that PostgreSQL lacks (bit, money, datetime, nvarchar) become its own.
        /// </summary>
        private static List<Token> TranslateTable(List<Token> tokens)
        {
            var output = new List<Token>();
            for (var i = 0; i < tokens.Count; i++)
            {
                if (new[] { "BIT", "MONEY", "DATETIME", "NVARCHAR" }.Any(tokens[i].Is))
                {
                    var end = i + 1 < tokens.Count && tokens[i + 1].IsSymbol("(") ? MatchParen(tokens, i + 1) + 1 : i + 1;
                    output.Add(MapType(tokens.GetRange(i, end - i)));
                    i = end - 1;
                }
                else
                {
                    output.Add(tokens[i]);
                }
            }
            return output;
        }

        /// <summary>
        /// CREATE FUNCTION f(@a type, ...) RETURNS type AS BEGIN RETURN expr END becomes an SQL
        /// function whose body selects expr.
        /// </summary>
        private static List<Token> TranslateFunction(List<Token> tokens)
        {
            var close = MatchParen(tokens, 3);
            var arguments = new Dictionary<string, Token>(StringComparer.OrdinalIgnoreCase);
            var types = new List<string>();
            foreach (var argument in Split(tokens, 4, close, t => t.IsSymbol(",")))
            {
                arguments[argument[0].Text] = Token.Word("$" + (arguments.Count + 1));
                types.Add(MapType(argument.Skip(1).ToList()).Text);
            }
            var asIndex = IndexAtDepthZero(tokens, close + 1, t => t.Is("AS"));
            var returns = MapType(tokens.GetRange(close + 2, asIndex - close - 2));
            var body = tokens.GetRange(asIndex + 3, tokens.Count - asIndex - 4)
                .Select(t => t.Kind == TokenKind.Variable ? arguments[t.Text] : t);
            return Words("CREATE FUNCTION").Append(tokens[2]).Append(Token.Word("(" + string.Join(", ", types) + ")"))
                .Concat(Words("RETURNS")).Append(returns).Concat(Words("LANGUAGE sql AS $$ SELECT")).Concat(body)
                .Append(Token.Word("$$")).ToList();
        }

        /// <summary>
        /// SQL Server's functions, string concatenation, NULL order and dbo. names; a number compared
        /// with a column is sent as an untyped literal, so that it also compares with a boolean (bit).
        /// </summary>
        private static List<Token> Rewrite(List<Token> tokens)
        {
            var output = new List<Token>();
            for (var i = 0; i < tokens.Count; i++)
            {
                var token = tokens[i];
                var next = i + 1 < tokens.Count ? tokens[i + 1] : null;
                if (token.Is("dbo") && next != null && next.IsSymbol("."))
                {
                    i++;
                }
                else if (token.Kind == TokenKind.Word && next != null && next.IsSymbol("(") && IsFunction(token))
                {
                    var close = MatchParen(tokens, i + 1);
                    output.AddRange(RewriteFunction(token.Text.ToUpperInvariant(), tokens.GetRange(i + 2, close - i - 2)));
                    i = close;
                }
                else if (token.Is("ORDER") && next != null && next.Is("BY"))
                {
                    // SQL Server sorts NULL as the lowest value: first ascending, last descending.
                    var end = IndexAtDepthZero(tokens, i + 2, t => t.IsSymbol(")") || t.Is("LIMIT"));
                    var items = Split(tokens, i + 2, end, t => t.IsSymbol(","));
                    output.AddRange(Words("ORDER BY"));
                    foreach (var item in items)
                    {
                        output.AddRange(Rewrite(item).Concat(Words(item.Last().Is("DESC") ? "NULLS LAST" : "NULLS FIRST")));
                        output.Add(Token.Symbol(","));
                    }
                    output.RemoveAt(output.Count - 1);
                    i = end - 1;
                }
                else if (token.IsSymbol("+") && (next?.Kind == TokenKind.String || output.LastOrDefault()?.Kind == TokenKind.String))
                {
                    // Only a + with a string literal on one side becomes ||; two string columns or
                    // variables joined with + are sent as +, which PostgreSQL does not accept for
                    // text.
                    output.Add(Token.Symbol("||"));
                }
                else if (IsComparison(token) && next?.Kind == TokenKind.Number)
                {
                    output.Add(token);
                    output.Add(Quoted(next));
                    i++;
                }
                else
                {
                    output.Add(token);
                }
            }
            return output;
        }

        private static bool IsFunction(Token token)
        {
            // Other SQL Server functions, such as LEN or DATEPART, reach PostgreSQL unchanged.
            return new[] { "ISNULL", "GETDATE", "DATEADD", "DATEDIFF", "CONVERT", "CAST" }.Any(token.Is);
        }

        private static IEnumerable<Token> RewriteFunction(string name, List<Token> inside)
        {
            var arguments = Split(inside, 0, inside.Count, t => t.IsSymbol(",")).Select(Rewrite).ToList();
            switch (name)
            {
                case "ISNULL":
                    // The result keeps the first argument's type: a bare number is left untyped.
                    var fallback = arguments[1].Count == 1 && arguments[1][0].Kind == TokenKind.Number
                        ? new List<Token> { Quoted(arguments[1][0]) } : arguments[1];
                    return Words("COALESCE").Append(Token.Symbol("(")).Concat(arguments[0]).Append(Token.Symbol(","))
                        .Concat(fallback).Append(Token.Symbol(")"));
                case "GETDATE":
                    // LOCALTIMESTAMP stays fixed at the start of the transaction in PostgreSQL,
                    // while GETDATE gives the time when each statement runs.
                    return Words("LOCALTIMESTAMP");
                case "DATEADD":
                    return Parenthesized(arguments[2].Append(Token.Symbol("+")).Concat(Parenthesized(arguments[1]))
                        .Append(Token.Symbol("*")).Append(Token.Word("INTERVAL")).Append(Token.String("'1 " + DatePart(arguments[0][0]) + "'")));
                case "DATEDIFF":
                    if (DatePart(arguments[0][0]) != "day")
                    {
                        throw new NotSupportedException("DATEDIFF is supported in days only.");
                    }
                    // Day boundaries crossed, as SQL Server counts them.
                    return Parenthesized(Cast(arguments[2], "date").Append(Token.Symbol("-")).Concat(Cast(arguments[1], "date")));
                case "CONVERT":
                    // CONVERT's style argument, when given, is dropped.
                    return Cast(arguments[1], MapType(arguments[0]).Text);
                default:
                    var asIndex = IndexAtDepthZero(inside, 0, t => t.Is("AS"));
                    return Cast(Rewrite(inside.GetRange(0, asIndex)), MapType(inside.Skip(asIndex + 1).ToList()).Text);
            }
        }

        private static string DatePart(Token unit)
        {
            // Only mi and day are known; T-SQL also accepts minute, n, dd and d, and parts such as
            // hour.
            switch (unit.Text.ToUpperInvariant())
            {
                case "MI": return "minute";
                case "DAY": return "day";
                default: throw new NotSupportedException("Date part " + unit.Text + " is not supported.");
            }
        }

        private static Token MapType(List<Token> type)
        {
            var length = string.Concat(type.Skip(1).Select(t => t.Text));
            switch (type[0].Text.ToUpperInvariant())
            {
                case "BIT": return Token.Word("boolean");
                case "MONEY": return Token.Word("numeric(19,4)");
                // Milliseconds are kept as given, while SQL Server's datetime rounds to steps of
                // .000, .003 and .007 seconds.
                case "DATETIME": return Token.Word("timestamp(3)");
                // A bare nvarchar becomes text, whereas SQL Server reads nvarchar with no length
                // as nvarchar(1) in a definition and as nvarchar(30) in CAST or CONVERT.
                case "NVARCHAR": return Token.Word(length == "" || length.ToUpperInvariant() == "(MAX)" ? "text" : "varchar" + length);
                default: return Token.Word(type[0].Text + length);
            }
        }

        private static IEnumerable<Token> Cast(IEnumerable<Token> value, string type)
        {
            return Words("CAST").Append(Token.Symbol("(")).Concat(value).Append(Token.Word("AS")).Append(Token.Word(type)).Append(Token.Symbol(")"));
        }

        private static IEnumerable<Token> Parenthesized(IEnumerable<Token> tokens)
        {
            return new[] { Token.Symbol("(") }.Concat(tokens).Append(Token.Symbol(")"));
        }

        private static Token Quoted(Token number)
        {
            return Token.String("'" + number.Text + "'");
        }

        private static bool IsComparison(Token token)
        {
            return token.Kind == TokenKind.Symbol && new[] { "=", "<>", "!=", "<", ">", "<=", ">=" }.Contains(token.Text);
        }

        /// <summary>
        /// The text, with each variable bound as a typed parameter $n (a name used twice binds once).
        /// </summary>
        private string Render(List<Token> tokens, NpgsqlParameterCollection parameters)
        {
            var bound = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var text = new StringBuilder();
            Token previous = null;
            foreach (var token in tokens)
            {
                var piece = token.Text;
                if (token.Kind == TokenKind.Variable && !bound.TryGetValue(token.Text, out piece))
                {
                    // @@ROWCOUNT is bound as bigint, whereas SQL Server's is int.
                    var variable = token.Is("@@ROWCOUNT")
                        ? new Variable { Type = NpgsqlDbType.Bigint, Value = _rowCount }
                        : Lookup(token.Text);
                    parameters.Add(new NpgsqlParameter { NpgsqlDbType = variable.Type, Value = variable.Value });
                    piece = bound[token.Text] = "$" + parameters.Count;
                }
                if (previous != null && !previous.IsSymbol(".") && !token.IsSymbol("."))
                {
                    text.Append(' ');
                }
                text.Append(piece);
                previous = token;
            }
            return text.ToString();
        }

        #endregion

        #region Tokens

        private static List<Token> Prepend(string word, List<Token> tokens)
        {
            return new[] { Token.Word(word) }.Concat(tokens).ToList();
        }

        private static IEnumerable<Token> Words(string words)
        {
            return words.Split(' ').Select(Token.Word);
        }

        private static int MatchParen(List<Token> tokens, int open)
        {
            var depth = 0;
            for (var i = open; i < tokens.Count; i++)
            {
                depth += tokens[i].IsSymbol("(") ? 1 : tokens[i].IsSymbol(")") ? -1 : 0;
                if (depth == 0)
                {
                    return i;
                }
            }
            throw new InvalidOperationException("Unbalanced parentheses.");
        }

        /// <summary>
        /// The first index from start, outside parentheses, where the token matches; else the end.
        /// </summary>
        private static int IndexAtDepthZero(List<Token> tokens, int start, Func<Token, bool> match)
        {
            var depth = 0;
            for (var i = start; i < tokens.Count; i++)
            {
                if (depth == 0 && match(tokens[i]))
                {
                    return i;
                }
                depth += tokens[i].IsSymbol("(") ? 1 : tokens[i].IsSymbol(")") ? -1 : 0;
            }
            return tokens.Count;
        }

        private static List<List<Token>> Split(List<Token> tokens, int start, int end, Func<Token, bool> separator)
        {
            var parts = new List<List<Token>> { new List<Token>() };
            var depth = 0;
            for (var i = start; i < end; i++)
            {
                if (depth == 0 && separator(tokens[i]))
                {
                    parts.Add(new List<Token>());
                    continue;
                }
                depth += tokens[i].IsSymbol("(") ? 1 : tokens[i].IsSymbol(")") ? -1 : 0;
                parts[parts.Count - 1].Add(tokens[i]);
            }
            return parts;
        }

        private static List<Token> Lex(string text)
        {
            var tokens = new List<Token>();
            var i = 0;
            while (i < text.Length)
            {
                var c = text[i];
                var start = i;
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (c == '-' && i + 1 < text.Length && text[i + 1] == '-')
                {
                    i = text.IndexOf('\n', i) < 0 ? text.Length : text.IndexOf('\n', i);
                }
                else if (c == '/' && i + 1 < text.Length && text[i + 1] == '*')
                {
                    i = text.IndexOf("*/", i + 2, StringComparison.Ordinal) + 2;
                }
                else if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < text.Length && text[i + 1] == '\''))
                {
                    i = text.IndexOf('\'', i) + 1;
                    while (i < text.Length && (text[i] != '\'' || (i + 1 < text.Length && text[i + 1] == '\'')))
                    {
                        i += text[i] == '\'' ? 2 : 1;
                    }
                    i++;
                    tokens.Add(Token.String(text.Substring(start, i - start).TrimStart('N', 'n')));
                }
                else if (c == '[')
                {
                    // The name ends at the first ], unlike T-SQL, where ]] inside brackets stands
                    // for one ].
                    i = text.IndexOf(']', i) + 1;
                    tokens.Add(Token.Word(text.Substring(start + 1, i - start - 2)));
                }
                else if (c == '@' || char.IsLetter(c) || c == '_' || c == '#')
                {
                    i++;
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || text[i] == '@' || text[i] == '#' || text[i] == '$'))
                    {
                        i++;
                    }
                    var word = text.Substring(start, i - start);
                    tokens.Add(c == '@' ? new Token(TokenKind.Variable, word) : Token.Word(word));
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < text.Length && char.IsDigit(text[i + 1])))
                {
                    // An exponent such as the e5 of 1e5 is not read as part of the number.
                    while (i < text.Length && (char.IsDigit(text[i]) || text[i] == '.'))
                    {
                        i++;
                    }
                    tokens.Add(new Token(TokenKind.Number, text.Substring(start, i - start)));
                }
                else
                {
                    var pair = i + 1 < text.Length ? text.Substring(i, 2) : "";
                    var symbol = pair == ">=" || pair == "<=" || pair == "<>" || pair == "!=" ? pair : c.ToString();
                    i += symbol.Length;
                    tokens.Add(Token.Symbol(symbol));
                }
            }
            return tokens;
        }

        private enum TokenKind
        {
            Word,
            Variable,
            Number,
            String,
            Symbol,
        }

        private sealed class Token
        {
            public Token(TokenKind kind, string text)
            {
                Kind = kind;
                Text = text;
            }

            public TokenKind Kind { get; }

            public string Text { get; }

            public static Token Word(string text) => new Token(TokenKind.Word, text);

            public static Token Symbol(string text) => new Token(TokenKind.Symbol, text);

            public static Token String(string text) => new Token(TokenKind.String, text);

            public bool Is(string word) => Kind != TokenKind.Symbol && Kind != TokenKind.String && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);

            public bool IsSymbol(string symbol) => Kind == TokenKind.Symbol && Text == symbol;
        }

        #endregion

        #region Statements

        private enum StatementKind
        {
            Sql,
            Declare,
            Set,
            If,
            Block,
        }

        private sealed class Statement
        {
            public StatementKind Kind;
            public string Name;
            public List<Token> Tokens;
            public Statement Then;
            public Statement Else;
            public List<Statement> Body = new List<Statement>();
        }

        private sealed class Variable
        {
            public NpgsqlDbType Type;
            public object Value;
        }

        /// <summary>
        /// Splits a batch into statements; they need not end with ';'.
        /// </summary>
        private sealed class Parser
        {
            private readonly List<Token> _tokens;
            private int _index;

            public Parser(List<Token> tokens)
            {
                _tokens = tokens;
            }

            public bool AtEnd
            {
                get
                {
                    while (_index < _tokens.Count && _tokens[_index].IsSymbol(";"))
                    {
                        _index++;
                    }
                    return _index >= _tokens.Count;
                }
            }

            public Statement Statement()
            {
                if (AtEnd)
                {
                    throw new InvalidOperationException("Incorrect syntax near the end of the batch.");
                }
                var first = _tokens[_index++];
                // Every BEGIN opens a block, so BEGIN TRAN, BEGIN TRANSACTION and BEGIN TRY are
                // not read as T-SQL reads them.
                if (first.Is("BEGIN"))
                {
                    var block = new Statement { Kind = StatementKind.Block };
                    while (!AtEnd && !_tokens[_index].Is("END"))
                    {
                        block.Body.Add(Statement());
                    }
                    if (AtEnd)
                    {
                        throw new InvalidOperationException("END expected.");
                    }
                    _index++;
                    return block;
                }
                if (first.Is("IF"))
                {
                    var statement = new Statement { Kind = StatementKind.If, Tokens = Clause(null) };
                    statement.Then = Statement();
                    if (!AtEnd && _tokens[_index].Is("ELSE"))
                    {
                        _index++;
                        statement.Else = Statement();
                    }
                    return statement;
                }
                if (first.Is("DECLARE") || first.Is("SET"))
                {
                    var name = _tokens[_index++].Text;
                    if (first.Is("SET"))
                    {
                        // The token after the name is skipped unread, so only SET @v = expr works;
                        // SET options such as NOCOUNT and compound forms such as += are not
                        // understood.
                        _index++;
                    }
                    return new Statement { Kind = first.Is("SET") ? StatementKind.Set : StatementKind.Declare, Name = name, Tokens = Clause(null) };
                }
                if (first.Is("CREATE") && _tokens[_index].Is("FUNCTION"))
                {
                    // A function is a batch of its own, so the rest of the batch is its body.
                    var rest = _tokens.Skip(_index).ToList();
                    _index = _tokens.Count;
                    return new Statement { Kind = StatementKind.Sql, Tokens = Prepend(first.Text, rest) };
                }
                return new Statement { Kind = StatementKind.Sql, Tokens = Prepend(first.Text, Clause(first)) };
            }

            /// <summary>
            /// Reads up to the next ';' or the keyword that starts the next statement, outside
            /// parentheses and CASE; an UPDATE keeps its SET, a UNION its SELECT, a DROP its IF EXISTS.
            /// </summary>
            private List<Token> Clause(Token first)
            {
                var tokens = new List<Token>();
                int depth = 0, cases = 0;
                var openSet = first != null && first.Is("UPDATE");
                while (_index < _tokens.Count)
                {
                    var token = _tokens[_index];
                    if (depth == 0)
                    {
                        if (token.IsSymbol(";"))
                        {
                            break;
                        }
                        if (token.Is("CASE"))
                        {
                            cases++;
                        }
                        else if (token.Is("END") && cases > 0)
                        {
                            cases--;
                        }
                        else if (token.Is("SET") && openSet)
                        {
                            openSet = false;
                        }
                        else if (cases == 0 && StatementStarts.Any(token.Is) &&
                                 !(token.Is("SELECT") && tokens.Count > 0 && (tokens[tokens.Count - 1].Is("UNION") || tokens[tokens.Count - 1].Is("ALL"))) &&
                                 !(token.Is("IF") && first != null && first.Is("DROP")))
                        {
                            // An unparenthesized SELECT after INSERT INTO t, EXCEPT or INTERSECT
                            // lands here and starts a new statement, so INSERT ... SELECT runs as
                            // two statements, unlike T-SQL.
                            break;
                        }
                    }
                    depth += token.IsSymbol("(") ? 1 : token.IsSymbol(")") ? -1 : 0;
                    tokens.Add(token);
                    _index++;
                }
                return tokens;
            }
        }

        #endregion
    }
}
