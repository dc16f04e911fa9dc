// Stand-in for the Microsoft Script Control (Windows COM), which can't be had here. It runs only a
// small part of VBScript: Function and Sub blocks, Option Explicit (not enforced), On Error Resume
// Next, Dim, assignment with and without Set, calls with or without parentheses and with Call,
// If/Else/End If blocks, For Each/Next, Exit Sub/Function, comments; numbers, strings, True, False,
// variables, procedure calls, members and indexers of the objects added, Err, and the operators
// & + - * / = <> < > <= >=. Nothing else of VBScript.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;

namespace MSScriptControl
{
    public class ScriptControlClass : ScriptControl
    {
        const RegexOptions IgnoreCase = RegexOptions.IgnoreCase;

        static readonly Regex _tokenRegex = new Regex(
            @"\G\s*(\d+(?:\.\d+)?|""(?:[^""]|"""")*""|[A-Za-z_]\w*|<>|<=|>=|[-+*/&=<>(),.])\s*");

        readonly Dictionary<string, object> _objects = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        readonly Dictionary<string, object> _globals = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        readonly Dictionary<string, Procedure> _procedures = new Dictionary<string, Procedure>(StringComparer.OrdinalIgnoreCase);

        readonly Queue<List<Statement>> _moduleCodeNotRun = new Queue<List<Statement>>();

        readonly ErrObject _err = new ErrObject();

        /// <summary>
        /// Language is stored but ignored in this stub, which always interprets its VBScript
        /// subset, unlike the Script Control, which uses it to choose the script engine, such as
        /// VBScript or JScript.
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// Timeout is ignored in this stub, so a script runs until it ends, unlike the Script
        /// Control, where it limits in milliseconds how long a call may run.
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// AllowUI is ignored in this stub, unlike the Script Control, where it decides whether the
        /// script may show user interface such as message boxes.
        /// </summary>
        public bool AllowUI { get; set; }

        /// <summary>
        /// AddMembers is ignored in this stub, so an added object's members are reached only
        /// through its name, unlike the Script Control, where AddMembers true also makes them
        /// usable as global names.
        /// </summary>
        public void AddObject(string Name, object Object, bool AddMembers = false)
        {
            if (_objects.ContainsKey(Name))
            {
                throw new ArgumentException($"An object named '{Name}' is already added");
            }
            _objects.Add(Name, Object);
        }

        public void AddCode(string Code)
        {
            var lines = new Queue<string>(Code.Split('\n').Select(StripComment).Where(line => line.Length > 0));
            var moduleCode = new List<Statement>();
            while (lines.Count > 0)
            {
                var header = Regex.Match(lines.Peek(), @"^(?:(?:Public|Private)\s+)?(Sub|Function)\s+(\w+)\s*(?:\((.*)\))?$", IgnoreCase);
                if (!header.Success)
                {
                    moduleCode.Add(ParseStatement(lines));
                    continue;
                }
                lines.Dequeue();
                var kind = header.Groups[1].Value;
                _procedures[header.Groups[2].Value] = new Procedure
                {
                    Name = header.Groups[2].Value,
                    IsFunction = kind.Equals("Function", StringComparison.OrdinalIgnoreCase),
                    Parameters = header.Groups[3].Value.Split(',')
                        .Select(p => Regex.Replace(p.Trim(), @"^(ByVal|ByRef)\s+", "", IgnoreCase))
                        .Where(p => p.Length > 0).ToList(),
                    Body = ParseBlock(lines, out _, "End " + kind)
                };
            }
            // Module-level statements are only queued in this stub and run at the next Run call,
            // unlike the Script Control, which runs them as AddCode is called.
            _moduleCodeNotRun.Enqueue(moduleCode);
        }

        /// <summary>
        /// Runs the module-level code not run yet, then calls the procedure, or reads the module-level
        /// variable, of that name.
        /// </summary>
        public object Run(string ProcedureName, ref object[] Parameters)
        {
            while (_moduleCodeNotRun.Count > 0)
            {
                Execute(_moduleCodeNotRun.Dequeue(), new Frame { Locals = _globals });
            }
            if (_procedures.TryGetValue(ProcedureName, out var procedure))
            {
                return Call(procedure, Parameters ?? new object[0]);
            }
            _globals.TryGetValue(ProcedureName, out var value);
            return value;
        }

        static string StripComment(string line)
        {
            var inString = false;
            for (var i = 0; i < line.Length; i++)
            {
                if (line[i] == '"') inString = !inString;
                else if (line[i] == '\'' && !inString) return line.Substring(0, i).Trim();
            }
            return line.Trim();
        }

        static Statement ParseStatement(Queue<string> lines)
        {
            var statement = new Statement { Text = lines.Dequeue() };
            if (Regex.IsMatch(statement.Text, @"^If\s.*\sThen$", IgnoreCase))
            {
                statement.Body = ParseBlock(lines, out var end, "Else", "End If");
                statement.ElseBody = end == "Else" ? ParseBlock(lines, out _, "End If") : new List<Statement>();
            }
            else if (Regex.IsMatch(statement.Text, @"^For\s+Each\s", IgnoreCase))
            {
                statement.Body = ParseBlock(lines, out _, "Next");
            }
            return statement;
        }

        static List<Statement> ParseBlock(Queue<string> lines, out string end, params string[] ends)
        {
            var block = new List<Statement>();
            while (lines.Count > 0)
            {
                var line = lines.Peek();
                end = ends.FirstOrDefault(e => Regex.IsMatch(line, "^" + e.Replace(" ", @"\s+") + "$", IgnoreCase));
                if (end != null)
                {
                    lines.Dequeue();
                    return block;
                }
                block.Add(ParseStatement(lines));
            }
            throw new ScriptException(1002, $"Syntax error: expected '{ends.Last()}'");
        }

        /// <summary>
        /// Returns true when Exit Sub or Exit Function leaves the procedure.
        /// </summary>
        bool Execute(List<Statement> block, Frame frame)
        {
            foreach (var statement in block)
            {
                try
                {
                    if (Execute(statement, frame)) return true;
                }
                catch (Exception e) when (frame.ResumeNext)
                {
                    _err.Number = (e as ScriptException)?.Number ?? 440;
                    _err.Description = e.Message;
                }
            }
            return false;
        }

        bool Execute(Statement statement, Frame frame)
        {
            var text = statement.Text;
            Match match;
            if ((match = Regex.Match(text, @"^If\s+(.+)\s+Then$", IgnoreCase)).Success)
            {
                return Execute(ToBoolean(Evaluate(match.Groups[1].Value, frame)) ? statement.Body : statement.ElseBody, frame);
            }
            if ((match = Regex.Match(text, @"^For\s+Each\s+(\w+)\s+In\s+(.+)$", IgnoreCase)).Success)
            {
                if (!(Evaluate(match.Groups[2].Value, frame) is IEnumerable items))
                {
                    throw new ScriptException(451, "Object not a collection");
                }
                foreach (var item in items)
                {
                    Assign(match.Groups[1].Value, item, frame);
                    if (Execute(statement.Body, frame)) return true;
                }
                return false;
            }
            if (Regex.IsMatch(text, @"^Exit\s+(Sub|Function)$", IgnoreCase)) return true;
            if (Regex.IsMatch(text, @"^On\s+Error\s+Resume\s+Next$", IgnoreCase))
            {
                // This stub leaves Err as it was, unlike VBScript, where On Error Resume Next
                // resets Err's properties to zero and empty strings.
                frame.ResumeNext = true;
            }
            else if ((match = Regex.Match(text, @"^Dim\s+(.+)$", IgnoreCase)).Success)
            {
                foreach (var name in match.Groups[1].Value.Split(',').Select(n => n.Trim()))
                {
                    if (!frame.Locals.ContainsKey(name)) frame.Locals[name] = null;
                }
            }
            else if ((match = Regex.Match(text, @"^Set\s+(\w+)\s*=(.+)$", IgnoreCase)).Success)
            {
                Assign(match.Groups[1].Value, Evaluate(match.Groups[2].Value, frame), frame);
            }
            else if ((match = Regex.Match(text, @"^(\w+)\s*=(.+)$")).Success)
            {
                Assign(match.Groups[1].Value, DefaultValue(Evaluate(match.Groups[2].Value, frame)), frame);
            }
            else if (!Regex.IsMatch(text, @"^Option\s+Explicit$", IgnoreCase))
            {
                CallStatement(Regex.Replace(text, @"^Call\s+", "", IgnoreCase), frame);
            }
            return false;
        }

        void Assign(string name, object value, Frame frame)
        {
            (frame.Locals.ContainsKey(name) ? frame.Locals : _globals)[name] = value;
        }

        /// <summary>
        /// A call statement: Name, Name args, Name(args), obj.Method args or obj.Method(args).
        /// </summary>
        void CallStatement(string text, Frame frame)
        {
            var tokens = new Tokens(text);
            var path = new List<string> { tokens.Next() };
            while (tokens.Accept(".") != null) path.Add(tokens.Next());
            object[] args;
            if (tokens.Peek() == null)
            {
                args = new object[0];
            }
            else if (tokens.Peek() == "(" && tokens.ClosingParenthesis() == tokens.Count - 1)
            {
                args = Arguments(tokens, frame);
            }
            else
            {
                var list = new List<object> { Comparison(tokens, frame) };
                while (tokens.Accept(",") != null) list.Add(Comparison(tokens, frame));
                args = list.ToArray();
            }
            tokens.ExpectEnd();

            if (path.Count == 1)
            {
                if (!_procedures.TryGetValue(path[0], out var procedure))
                {
                    throw new ScriptException(13, $"Type mismatch: '{path[0]}'");
                }
                Call(procedure, args);
                return;
            }
            var target = Name(path[0], new object[0], frame);
            for (var i = 1; i < path.Count - 1; i++)
            {
                target = Invoke(target, path[i], new object[0]);
            }
            Invoke(target, path.Last(), args);
        }

        object Call(Procedure procedure, object[] args)
        {
            if (args.Length != procedure.Parameters.Count)
            {
                throw new ScriptException(450, $"Wrong number of arguments: '{procedure.Name}'");
            }
            var frame = new Frame { Locals = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) };
            if (procedure.IsFunction) frame.Locals[procedure.Name] = null;
            for (var i = 0; i < args.Length; i++)
            {
                frame.Locals[procedure.Parameters[i]] = args[i];
            }
            Execute(procedure.Body, frame);
            return procedure.IsFunction ? frame.Locals[procedure.Name] : null;
        }

        object Evaluate(string text, Frame frame)
        {
            var tokens = new Tokens(text);
            var value = Comparison(tokens, frame);
            tokens.ExpectEnd();
            return value;
        }

        object Comparison(Tokens tokens, Frame frame)
        {
            var left = Concatenation(tokens, frame);
            string op;
            while ((op = tokens.Accept("=", "<>", "<=", ">=", "<", ">")) != null)
            {
                var right = Concatenation(tokens, frame);
                var a = DefaultValue(left);
                var b = DefaultValue(right);
                var order = (a == null || a is string) && (b == null || b is string)
                    ? string.CompareOrdinal((string)a ?? "", (string)b ?? "")
                    : ToDouble(a).CompareTo(ToDouble(b));
                left = op == "=" ? order == 0 : op == "<>" ? order != 0 : op == "<" ? order < 0
                    : op == ">" ? order > 0 : op == "<=" ? order <= 0 : order >= 0;
            }
            return left;
        }

        object Concatenation(Tokens tokens, Frame frame)
        {
            var left = Additive(tokens, frame);
            while (tokens.Accept("&") != null)
            {
                left = Text(left) + Text(Additive(tokens, frame));
            }
            return left;
        }

        object Additive(Tokens tokens, Frame frame)
        {
            var left = Multiplicative(tokens, frame);
            string op;
            while ((op = tokens.Accept("+", "-")) != null)
            {
                var right = Multiplicative(tokens, frame);
                left = op == "+" && DefaultValue(left) is string a && DefaultValue(right) is string b
                    ? a + b
                    : Arithmetic(op, left, right);
            }
            return left;
        }

        object Multiplicative(Tokens tokens, Frame frame)
        {
            var left = Unary(tokens, frame);
            string op;
            while ((op = tokens.Accept("*", "/")) != null)
            {
                left = Arithmetic(op, left, Unary(tokens, frame));
            }
            return left;
        }

        object Unary(Tokens tokens, Frame frame)
        {
            return tokens.Accept("-") != null ? Arithmetic("-", 0, Unary(tokens, frame)) : Postfix(tokens, frame);
        }

        object Postfix(Tokens tokens, Frame frame)
        {
            var token = tokens.Next();
            object value;
            if (token == "(")
            {
                value = Comparison(tokens, frame);
                tokens.Expect(")");
            }
            else if (char.IsDigit(token[0]))
            {
                value = token.Contains(".") ? double.Parse(token, CultureInfo.InvariantCulture) : Whole(long.Parse(token, CultureInfo.InvariantCulture));
            }
            else if (token[0] == '"')
            {
                value = token.Substring(1, token.Length - 2).Replace("\"\"", "\"");
            }
            else if (token.Equals("True", StringComparison.OrdinalIgnoreCase) || token.Equals("False", StringComparison.OrdinalIgnoreCase))
            {
                value = token.Equals("True", StringComparison.OrdinalIgnoreCase);
            }
            else if (char.IsLetter(token[0]) || token[0] == '_')
            {
                value = Name(token, tokens.Peek() == "(" ? Arguments(tokens, frame) : new object[0], frame);
            }
            else
            {
                throw new ScriptException(1002, $"Syntax error at '{token}'");
            }

            while (true)
            {
                if (tokens.Accept(".") != null)
                {
                    var member = tokens.Next();
                    value = Invoke(value, member, tokens.Peek() == "(" ? Arguments(tokens, frame) : new object[0]);
                }
                else if (tokens.Peek() == "(")
                {
                    value = Invoke(value, null, Arguments(tokens, frame));
                }
                else
                {
                    return value;
                }
            }
        }

        object[] Arguments(Tokens tokens, Frame frame)
        {
            tokens.Expect("(");
            var args = new List<object>();
            if (tokens.Accept(")") != null) return args.ToArray();
            do
            {
                args.Add(Comparison(tokens, frame));
            } while (tokens.Accept(",") != null);
            tokens.Expect(")");
            return args.ToArray();
        }

        /// <summary>
        /// A name in an expression: a variable, an added object, Err, or a procedure call; with
        /// arguments, a procedure call or an object's indexer.
        /// </summary>
        object Name(string name, object[] args, Frame frame)
        {
            if (args.Length == 0 && TryGetVariable(name, frame, out var value)) return value;
            if (_procedures.TryGetValue(name, out var procedure)) return Call(procedure, args);
            if (TryGetVariable(name, frame, out value)) return Invoke(value, null, args);
            if (args.Length == 0) return null;
            throw new ScriptException(13, $"Type mismatch: '{name}'");
        }

        bool TryGetVariable(string name, Frame frame, out object value)
        {
            if (name.Equals("Err", StringComparison.OrdinalIgnoreCase))
            {
                value = _err;
                return true;
            }
            return frame.Locals.TryGetValue(name, out value) || _globals.TryGetValue(name, out value)
                || _objects.TryGetValue(name, out value);
        }

        /// <summary>
        /// Calls a .NET object's property or method found by name whatever its case, or, with no
        /// member name, its indexer.
        /// </summary>
        static object Invoke(object target, string member, object[] args)
        {
            if (target == null || target is string || target.GetType().IsPrimitive)
            {
                throw new ScriptException(424, $"Object required: '{member}'");
            }
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
            var type = target.GetType();
            try
            {
                var property = type.GetProperties(flags).FirstOrDefault(p =>
                    (member == null ? args.Length > 0 : p.Name.Equals(member, StringComparison.OrdinalIgnoreCase))
                    && p.GetIndexParameters().Length == args.Length);
                if (property != null)
                {
                    return property.GetValue(target, Fit(property.GetIndexParameters(), args));
                }
                foreach (var method in type.GetMethods(flags).Where(m => m.Name.Equals(member, StringComparison.OrdinalIgnoreCase)))
                {
                    var fitted = Fit(method.GetParameters(), args);
                    if (fitted != null) return method.Invoke(target, fitted);
                }
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            throw new ScriptException(438, $"Object doesn't support this property or method: '{member}'");
        }

        /// <summary>
        /// Converts the arguments to the parameters' types, filling a params array from the remaining
        /// ones; null when they don't fit.
        /// </summary>
        static object[] Fit(ParameterInfo[] parameters, object[] args)
        {
            var fixedCount = parameters.Length;
            if (fixedCount > 0 && parameters[fixedCount - 1].IsDefined(typeof(ParamArrayAttribute), false))
            {
                fixedCount--;
                if (args.Length < fixedCount) return null;
                var elementType = parameters[fixedCount].ParameterType.GetElementType();
                var rest = Array.CreateInstance(elementType, args.Length - fixedCount);
                for (var i = 0; i < rest.Length; i++)
                {
                    rest.SetValue(ConvertTo(args[fixedCount + i], elementType), i);
                }
                return args.Take(fixedCount).Select((a, i) => ConvertTo(a, parameters[i].ParameterType))
                    .Concat(new object[] { rest }).ToArray();
            }
            return args.Length != fixedCount
                ? null
                : args.Select((a, i) => ConvertTo(a, parameters[i].ParameterType)).ToArray();
        }

        static object ConvertTo(object value, Type type)
        {
            if (type == typeof(object) || type.IsInstanceOfType(value)) return value;
            if (value == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            return Convert.ChangeType(DefaultValue(value), type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// An object's default value is its text; strings, numbers, booleans and null are their own.
        /// </summary>
        static object DefaultValue(object value)
        {
            return value == null || value is string || value is decimal || value.GetType().IsPrimitive
                ? value
                : value.ToString();
        }

        static string Text(object value)
        {
            value = DefaultValue(value);
            return value is bool b ? (b ? "True" : "False") : Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
        }

        static object Number(object value)
        {
            switch (DefaultValue(value))
            {
                case null:
                    return 0;
                case bool b:
                    return b ? -1 : 0;
                case int i:
                    return i;
                case string s:
                    if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var whole)) return whole;
                    if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var real)) return real;
                    throw new ScriptException(13, $"Type mismatch: '{s}'");
                case object other:
                    return Convert.ToDouble(other, CultureInfo.InvariantCulture);
            }
        }

        static double ToDouble(object value) => Convert.ToDouble(Number(value), CultureInfo.InvariantCulture);

        static bool ToBoolean(object value) => DefaultValue(value) is bool b ? b : ToDouble(value) != 0;

        static object Whole(long value) => value >= int.MinValue && value <= int.MaxValue ? (object)(int)value : (double)value;

        /// <summary>
        /// Whole numbers stay whole, but for division.
        /// </summary>
        static object Arithmetic(string op, object left, object right)
        {
            var a = Number(left);
            var b = Number(right);
            if (op == "/")
            {
                if (ToDouble(b) == 0) throw new ScriptException(11, "Division by zero");
                return ToDouble(a) / ToDouble(b);
            }
            if (a is int x && b is int y)
            {
                return Whole(op == "+" ? (long)x + y : op == "-" ? (long)x - y : (long)x * y);
            }
            var p = ToDouble(a);
            var q = ToDouble(b);
            return op == "+" ? p + q : op == "-" ? p - q : p * q;
        }

        class Tokens
        {
            readonly List<string> _list = new List<string>();

            int _position;

            public Tokens(string text)
            {
                var end = 0;
                for (var match = _tokenRegex.Match(text); match.Success; match = match.NextMatch())
                {
                    _list.Add(match.Groups[1].Value);
                    end = match.Index + match.Length;
                }
                if (end < text.Length)
                {
                    throw new ScriptException(1032, $"Invalid character in '{text}'");
                }
            }

            public int Count => _list.Count;

            public string Peek() => _position < _list.Count ? _list[_position] : null;

            public string Next() => Peek() != null ? _list[_position++] : throw new ScriptException(1002, "Syntax error: unexpected end of statement");

            public string Accept(params string[] options)
            {
                var token = Peek();
                if (token == null || !options.Contains(token, StringComparer.OrdinalIgnoreCase)) return null;
                _position++;
                return token;
            }

            public void Expect(string token)
            {
                if (Accept(token) == null) throw new ScriptException(1002, $"Syntax error: expected '{token}'");
            }

            public void ExpectEnd()
            {
                if (Peek() != null) throw new ScriptException(1025, $"Expected end of statement at '{Peek()}'");
            }

            /// <summary>
            /// The position of the parenthesis that closes the one at the current position.
            /// </summary>
            public int ClosingParenthesis()
            {
                var depth = 0;
                for (var i = _position; i < _list.Count; i++)
                {
                    depth += _list[i] == "(" ? 1 : _list[i] == ")" ? -1 : 0;
                    if (depth == 0) return i;
                }
                return -1;
            }
        }

        class Statement
        {
            public string Text;

            public List<Statement> Body;

            public List<Statement> ElseBody;
        }

        class Procedure
        {
            public string Name;

            public bool IsFunction;

            public List<string> Parameters;

            public List<Statement> Body;
        }

        class Frame
        {
            public Dictionary<string, object> Locals;

            public bool ResumeNext;
        }

        /// <summary>
        /// This stub's Err has only Number and Description, so Err.Clear or Err.Raise raises error
        /// 438 here, unlike VBScript, whose Err object also has Clear, Raise and Source.
        /// </summary>
        class ErrObject
        {
            public int Number { get; set; }

            public string Description { get; set; }
        }

        class ScriptException : Exception
        {
            public ScriptException(int number, string message) : base(message)
            {
                Number = number;
            }

            public int Number { get; }
        }
    }
}
