/*
 * Turns one typed line into a reflection call on a class of the program and returns the text to
 * print. Execute splits the line with Tokenize and resolves the first word through Classes. It
 * then hands the method name and the remaining words to Call, which tries each overload of that
 * name in turn. For each try, Bind converts the words to parameter values and Prepare swaps byte
 * buffers and left-off callbacks for native memory and recording delegates. The method is then
 * invoked, Release copies the buffers back and frees them, and Output prints the return value and
 * every ref, out or native argument as JSON.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace AccessControlServer
{
    /// <summary>
    /// The typed commands: "&lt;Class&gt; &lt;Method&gt; [arg ...]" calls that public method of the project's class
    /// (one instance per class for the run, static methods directly), "help" and "help &lt;Class&gt;".
    /// </summary>
    public static class CommandLoop
    {
        /// <summary>
        /// One object per class, created on its first instance call and reused by every later
        /// command of the run, so state one command sets is seen by the next.
        /// </summary>
        static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        /// <summary>
        /// Shared by Convert and ToJson, so arguments are read with the same rules that results are
        /// printed with.
        /// </summary>
        static readonly JsonSerializerOptions jsonOptions = CreateJsonOptions();

        static JsonSerializerOptions CreateJsonOptions()
        {
            // Fields count as members, names match in any case, cycles are cut instead of failing,
            // and numbers may arrive as strings such as "5" or "NaN".
            JsonSerializerOptions options = new JsonSerializerOptions
            {
                IncludeFields = true,
                PropertyNameCaseInsensitive = true,
                ReferenceHandler = ReferenceHandler.IgnoreCycles,
                NumberHandling = JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.AllowNamedFloatingPointLiterals
            };
            // Enums read and print by name, exceptions print as "Type: message", and IntPtr values
            // read and print as plain 64-bit numbers.
            options.Converters.Add(new JsonStringEnumConverter());
            options.Converters.Add(new ExceptionConverter());
            options.Converters.Add(new IntPtrConverter());
            return options;
        }

        /// <summary>
        /// The classes that commands can name: the top-level classes of the program, by short name (full name where two share it).
        /// </summary>
        public static readonly Dictionary<string, Type> Classes = FindClasses();

        static Dictionary<string, Type> FindClasses()
        {
            // Keeps top-level classes outside CommandLoop's own namespace and skips compiler-made
            // types such as closures and state machines, whose names start with '<'.
            List<Type> types = typeof(CommandLoop).Assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsNested && t.Namespace != null && t.Namespace != typeof(CommandLoop).Namespace
                    && !t.IsDefined(typeof(CompilerGeneratedAttribute), false) && !t.Name.StartsWith("<"))
                .ToList();
            // Keys ignore case, so a command may type a class name in any case.
            Dictionary<string, Type> classes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
            foreach (Type t in types)
            {
                // Every class is reachable by its full name. The short name is added only when no
                // other class shares it ignoring case, so two classes both named Api in different
                // namespaces are reachable only as Ns1.Api and Ns2.Api.
                classes[t.FullName] = t;
                if (types.Count(o => string.Equals(o.Name, t.Name, StringComparison.OrdinalIgnoreCase)) == 1)
                {
                    classes[t.Name] = t;
                }
            }
            return classes;
        }

        /// <summary>
        /// A class by its name in Classes, or by its short name in its exact case where two names differ only in case (Api, API).
        /// </summary>
        static bool TryFindClass(string name, out Type type)
        {
            if (Classes.TryGetValue(name, out type))
            {
                return true;
            }
            // Fallback when the lookup fails: with Api and API both present, neither short name is
            // a key, but 'API' still matches exactly one class by its case-sensitive name. Zero or
            // several matches give false and a null type. Distinct is needed because a class can
            // appear under two keys.
            List<Type> exact = Classes.Values.Distinct().Where(t => t.Name == name).ToList();
            type = exact.Count == 1 ? exact[0] : null;
            return type != null;
        }

        /// <summary>
        /// Runs one command line and returns what it prints.
        /// </summary>
        public static string Execute(string line)
        {
            try
            {
                // An empty or all-space line yields no words and prints nothing.
                List<string> words = Tokenize(line);
                if (words.Count == 0)
                {
                    return "";
                }
                // 'help' is checked first, so a class whose short name is help can only be reached
                // by its full name.
                if (words[0].Equals("help", StringComparison.OrdinalIgnoreCase))
                {
                    return words.Count > 1 ? HelpClass(words[1]) : Help();
                }
                Type type;
                if (!TryFindClass(words[0], out type))
                {
                    return "error: unknown class '" + words[0] + "' (type 'help' for the list)";
                }
                // A class name given alone lists that class's methods instead of calling anything.
                if (words.Count < 2)
                {
                    return HelpClass(words[0]);
                }
                return Call(type, words[1], words.Skip(2).ToList());
            }
            catch (Exception ex)
            {
                // Failures outside the invoked method, such as a constructor that throws in
                // Instance, become a one-line error instead of ending the loop.
                return "error: " + ex.Message;
            }
        }

        static IEnumerable<MethodInfo> PublicMethods(Type type)
        {
            // DeclaredOnly leaves out inherited members such as ToString. IsSpecialName drops
            // property and event accessors and operators, and open generic methods are dropped
            // because no type arguments can be typed.
            return type.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .Where(m => !m.IsSpecialName && !m.IsGenericMethodDefinition);
        }

        static string Help()
        {
            StringBuilder sb = new StringBuilder("Commands: <Class> <Method> [arg ...]; help <Class> lists its methods." + Environment.NewLine);
            sb.AppendLine("Arguments: numbers, true/false, text (\"quoted\" with spaces), enum names, dates, JSON for lists and classes; _ or nothing for ref/out.");
            // Each class is listed once: under its short name, or under its full name when the
            // short name is not a key. Classes without public methods are hidden.
            foreach (KeyValuePair<string, Type> c in Classes.Where(c => (c.Key == c.Value.Name || c.Key == c.Value.FullName && !Classes.ContainsKey(c.Value.Name))
                && PublicMethods(c.Value).Any()).OrderBy(c => c.Key))
            {
                sb.AppendLine("  " + c.Key + "  (" + c.Value.FullName + ", " + PublicMethods(c.Value).Count() + " methods)");
            }
            return sb.ToString().TrimEnd();
        }

        static string HelpClass(string name)
        {
            Type type;
            if (!TryFindClass(name, out type))
            {
                return "error: unknown class '" + name + "' (type 'help' for the list)";
            }
            StringBuilder sb = new StringBuilder(type.FullName + Environment.NewLine);
            foreach (MethodInfo m in PublicMethods(type).OrderBy(m => m.Name))
            {
                // One line per method, e.g. "static Boolean Name(out UInt32 id)", with the out/ref
                // marker taken from the parameter.
                sb.AppendLine("  " + (m.IsStatic ? "static " : "") + TypeName(m.ReturnType) + " " + m.Name + "("
                    + string.Join(", ", m.GetParameters().Select(p => (p.IsOut ? "out " : p.ParameterType.IsByRef ? "ref " : "")
                        + TypeName(p.ParameterType) + " " + p.Name)) + ")");
            }
            return sb.ToString().TrimEnd();
        }

        static string TypeName(Type t)
        {
            // By-ref types print as their element type, since HelpClass writes the ref/out marker
            // itself.
            if (t.IsByRef)
            {
                t = t.GetElementType();
            }
            if (t.IsGenericType)
            {
                // Strips the arity suffix and recurses, e.g. List`1 of Int32 prints as
                // List<Int32>.
                return t.Name.Substring(0, t.Name.IndexOf('`')) + "<" + string.Join(", ", t.GetGenericArguments().Select(TypeName)) + ">";
            }
            return t.Name;
        }

        static string Call(Type type, string methodName, List<string> args)
        {
            // Exact-case names are tried first. A case-insensitive match is tried only when no
            // exact name exists, so 'setdoor' still reaches SetDoor.
            List<MethodInfo> candidates = PublicMethods(type).Where(m => m.Name == methodName).ToList();
            if (candidates.Count == 0)
            {
                candidates = PublicMethods(type).Where(m => m.Name.Equals(methodName, StringComparison.OrdinalIgnoreCase)).ToList();
            }
            if (candidates.Count == 0)
            {
                return "error: " + type.Name + " has no public method '" + methodName + "' (type 'help " + type.Name + "')";
            }
            string lastError = null;
            // Forms with exactly as many parameters as words go first, then the rest by distance;
            // for two words that means 2, then 1 or 3 parameters. The first form that binds is the
            // one called, and no later form is tried even if that call throws.
            foreach (MethodInfo method in candidates.OrderBy(m => m.GetParameters().Length == args.Count ? 0 : 1)
                .ThenBy(m => Math.Abs(m.GetParameters().Length - args.Count)))
            {
                object[] values;
                string error = Bind(method, args, out values);
                if (error != null)
                {
                    // Only the last binding error is kept for the message printed when no form
                    // fits.
                    lastError = error;
                    continue;
                }
                // The instance is created before Prepare runs, so a failing constructor leaves no
                // unmanaged buffer allocated.
                object target = method.IsStatic ? null : Instance(type);
                object result;
                Dictionary<int, object> native = Prepare(method, values);
                try
                {
                    // Invoke writes ref and out results back into values, which Release and Output
                    // then read.
                    result = method.Invoke(target, values);
                }
                catch (TargetInvocationException ex)
                {
                    // Exceptions thrown by the called method arrive wrapped, so the inner
                    // exception's type and message are printed instead.
                    Exception inner = ex.InnerException ?? ex;
                    return "error: " + inner.GetType().Name + ": " + inner.Message;
                }
                finally
                {
                    // Runs after a normal return and after a throw, so every buffer Prepare
                    // allocated is copied back and freed.
                    Release(values, native);
                }
                return Output(method, result, values, native);
            }
            return "error: no form of " + type.Name + "." + methodName + " takes these arguments (" + lastError + ")";
        }

        static object Instance(Type type)
        {
            object instance;
            if (!instances.TryGetValue(type, out instance))
            {
                // Passing true allows a non-public parameterless constructor. A class without one
                // throws, and Execute prints the error.
                instance = Activator.CreateInstance(type, true);
                instances[type] = instance;
            }
            return instance;
        }

        static string Bind(MethodInfo method, List<string> args, out object[] values)
        {
            ParameterInfo[] parameters = method.GetParameters();
            values = new object[parameters.Length];
            // More words than parameters rules out this form. Fewer words are allowed because
            // missing trailing parameters may still be filled.
            if (args.Count > parameters.Length)
            {
                return parameters.Length + " parameters, " + args.Count + " given";
            }
            for (int i = 0; i < parameters.Length; i++)
            {
                ParameterInfo p = parameters[i];
                Type t = p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType;
                // A word '_' counts as left off, the same as a missing trailing word.
                bool given = i < args.Count && args[i] != "_";
                // A left-off callback gets an empty list of recorded calls, and a left-off IntPtr
                // gets a null pointer. Prepare later turns the list into a delegate.
                if (!given && (typeof(Delegate).IsAssignableFrom(t) || p.ParameterType == typeof(IntPtr)))
                {
                    values[i] = t == typeof(IntPtr) ? IntPtr.Zero : new List<object[]>();
                    continue;
                }
                if (!given)
                {
                    if (p.IsOut || p.ParameterType.IsByRef)
                    {
                        // A left-off out gets the default value, and a left-off ref gets LeftOff's
                        // empty value so the method has an object to fill. A '_' on an ordinary
                        // parameter with no default gives the type's default, while a missing
                        // trailing word with no default rejects this form.
                        values[i] = p.IsOut ? Default(t) : LeftOff(t);
                    }
                    else if (p.HasDefaultValue)
                    {
                        values[i] = p.DefaultValue;
                    }
                    else if (i < args.Count)
                    {
                        values[i] = Default(t);
                    }
                    else
                    {
                        return "'" + p.Name + "' is missing";
                    }
                    continue;
                }
                try
                {
                    long size;
                    // An IntPtr word that is a number, e.g. 16, becomes a zeroed 16-byte buffer,
                    // and 0 becomes an empty one. Other IntPtr words are read as bytes, as a JSON
                    // array or base64, and every other type goes through Convert.
                    values[i] = p.ParameterType != typeof(IntPtr) ? Convert(args[i], t)
                        : long.TryParse(args[i], out size) ? new byte[size] : Convert(args[i], typeof(byte[]));
                }
                catch (Exception ex)
                {
                    // A conversion failure rejects only this form, and Call moves on to the next
                    // overload.
                    return "'" + p.Name + "': " + ex.Message;
                }
            }
            return null;
        }

        /// <summary>
        /// Native arguments: an IntPtr given as a size or as bytes (JSON or base64) becomes a buffer of the loop's
        /// (printed back after the call); a callback left off becomes a recorder of its calls (printed too).
        /// </summary>
        static Dictionary<int, object> Prepare(MethodInfo method, object[] values)
        {
            // Maps a parameter index to the managed byte array or call list that Output prints in
            // place of the raw argument.
            Dictionary<int, object> native = new Dictionary<int, object>();
            ParameterInfo[] parameters = method.GetParameters();
            for (int i = 0; i < values.Length; i++)
            {
                byte[] bytes = values[i] as byte[];
                List<object[]> calls = values[i] as List<object[]>;
                if (parameters[i].ParameterType == typeof(IntPtr) && bytes != null)
                {
                    values[i] = IntPtr.Zero;
                    // An empty buffer is passed as a null pointer and not tracked, so nothing is
                    // copied back or freed for it.
                    if (bytes.Length > 0)
                    {
                        // The bytes are copied into unmanaged memory so the callee can write
                        // through the pointer.
                        values[i] = Marshal.AllocHGlobal(bytes.Length);
                        Marshal.Copy(bytes, 0, (IntPtr)values[i], bytes.Length);
                        native[i] = bytes;
                    }
                }
                else if (calls != null && typeof(Delegate).IsAssignableFrom(parameters[i].ParameterType))
                {
                    MethodInfo invoke = parameters[i].ParameterType.GetMethod("Invoke");
                    // Builds a delegate of the parameter's exact type whose body adds an object[]
                    // of its boxed arguments to calls. A callback invoked with (7, p) therefore
                    // records [7, p].
                    ParameterExpression[] ps = invoke.GetParameters().Select(q => Expression.Parameter(q.ParameterType, q.Name)).ToArray();
                    Expression record = Expression.Call(Expression.Constant(calls), typeof(List<object[]>).GetMethod("Add"),
                        Expression.NewArrayInit(typeof(object), ps.Select(q => Expression.Convert(q, typeof(object)))));
                    values[i] = Expression.Lambda(parameters[i].ParameterType, record, ps).Compile();
                    native[i] = calls;
                }
            }
            return native;
        }

        static void Release(object[] values, Dictionary<int, object> native)
        {
            foreach (KeyValuePair<int, object> n in native)
            {
                byte[] bytes = n.Value as byte[];
                if (bytes != null)
                {
                    // The bytes are copied back before the memory is freed, so writes made by the
                    // method show in the output. The slot then holds the managed bytes again.
                    Marshal.Copy((IntPtr)values[n.Key], bytes, 0, bytes.Length);
                    Marshal.FreeHGlobal((IntPtr)values[n.Key]);
                    values[n.Key] = bytes;
                }
            }
        }

        static object Default(Type t)
        {
            // A zero value for structs, and null for classes, strings and arrays.
            return t.IsValueType ? Activator.CreateInstance(t) : null;
        }

        /// <summary>
        /// The value of a ref argument that the command leaves off: a new empty object where the type has one.
        /// </summary>
        static object LeftOff(Type t)
        {
            // Returns an empty string, a zero struct, or a new instance when the type has a public
            // parameterless constructor. Arrays, abstract types and types without such a
            // constructor get null.
            if (t == typeof(string))
            {
                return "";
            }
            if (t.IsValueType)
            {
                return Activator.CreateInstance(t);
            }
            if (!t.IsArray && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
            {
                return Activator.CreateInstance(t);
            }
            return null;
        }

        /// <summary>
        /// Converts one typed argument to the parameter's type.
        /// </summary>
        public static object Convert(string text, Type t)
        {
            Type underlying = Nullable.GetUnderlyingType(t);
            if (underlying != null)
            {
                // For a nullable type the word null gives null, and any other word converts as the
                // underlying type.
                return text == "null" ? null : Convert(text, underlying);
            }
            if (t == typeof(string) || t == typeof(object))
            {
                // An object parameter receives the raw word as a string.
                return text;
            }
            if (t.IsEnum)
            {
                // Names match ignoring case, and a number also parses as an enum value.
                return Enum.Parse(t, text, true);
            }
            if (t == typeof(bool))
            {
                // Besides true and false in any case, 1 and 0 are accepted; any other word throws.
                return text == "1" || (text != "0" && bool.Parse(text));
            }
            if (t == typeof(char))
            {
                // Only the first character is taken, and an empty word ("") throws.
                return text[0];
            }
            if (t.IsPrimitive && t != typeof(IntPtr) && t != typeof(UIntPtr))
            {
                // A 0x prefix reads hex, e.g. 0x1F reads as 31, then narrows to the parameter type
                // and throws when the value does not fit. Other numbers parse with the invariant
                // culture, so '.' is the decimal point.
                if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                {
                    return System.Convert.ChangeType(ulong.Parse(text.Substring(2), NumberStyles.HexNumber), t, CultureInfo.InvariantCulture);
                }
                return System.Convert.ChangeType(text, t, CultureInfo.InvariantCulture);
            }
            if (t == typeof(DateTime))
            {
                return DateTime.Parse(text, CultureInfo.InvariantCulture);
            }
            if (t == typeof(TimeSpan))
            {
                return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
            }
            if (t == typeof(System.Net.Sockets.TcpClient))
            {
                // host:port opens a connection there (for the methods that talk over a caller's connection)
                int colon = text.LastIndexOf(':');
                return new System.Net.Sockets.TcpClient(text.Substring(0, colon), int.Parse(text.Substring(colon + 1), CultureInfo.InvariantCulture));
            }
            if (t == typeof(byte[]) && text.StartsWith("["))
            {
                // A JSON array of numbers such as [1,255] becomes a byte array.
                return Array.ConvertAll(JsonSerializer.Deserialize<int[]>(text), b => (byte)b);
            }
            try
            {
                // Every other type is read as JSON, e.g. a class from {"Name":"x"} or a list from
                // [1,2].
                return JsonSerializer.Deserialize(text, t, jsonOptions);
            }
            catch (JsonException)
            {
                // A word that is not valid JSON is retried as a JSON string. This lets bare text
                // reach types that read from strings, such as byte[] from base64.
                return JsonSerializer.Deserialize(JsonSerializer.Serialize(text), t, jsonOptions);
            }
        }

        static string Output(MethodInfo method, object result, object[] values, Dictionary<int, object> native)
        {
            List<string> parts = new List<string>();
            // Void methods print no return key, and with no ref or native argument either the
            // output is just ok.
            if (method.ReturnType != typeof(void))
            {
                parts.Add("\"return\": " + ToJson(result));
            }
            ParameterInfo[] parameters = method.GetParameters();
            for (int i = 0; i < parameters.Length; i++)
            {
                // Ref and out parameters and native arguments print under their parameter names. A
                // buffer prints as its managed byte array, which serializes as base64, and a
                // callback prints as its list of recorded calls.
                if (parameters[i].ParameterType.IsByRef || native.ContainsKey(i))
                {
                    parts.Add(JsonSerializer.Serialize(parameters[i].Name) + ": " + ToJson(native.ContainsKey(i) ? native[i] : values[i]));
                }
            }
            return parts.Count == 0 ? "ok" : "{ " + string.Join(", ", parts) + " }";
        }

        /// <summary>
        /// A value as JSON, or as its text where it has no JSON form.
        /// </summary>
        public static string ToJson(object value)
        {
            try
            {
                // Serializing by runtime type lets a derived object print all its members.
                return JsonSerializer.Serialize(value, value == null ? typeof(object) : value.GetType(), jsonOptions);
            }
            catch (Exception)
            {
                // A value the serializer cannot handle prints as its ToString text in quotes.
                return JsonSerializer.Serialize(value.ToString());
            }
        }

        /// <summary>
        /// Splits a command line into words: spaces part them, except inside "quotes" and JSON {…} or […].
        /// </summary>
        public static List<string> Tokenize(string line)
        {
            List<string> words = new List<string>();
            StringBuilder word = new StringBuilder();
            int depth = 0;
            bool inQuotes = false;
            bool quotedWord = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (inQuotes)
                {
                    // Outside JSON, a backslash inside quotes keeps only the character after it,
                    // so \" puts a quote into the word.
                    if (c == '\\' && i + 1 < line.Length && depth == 0)
                    {
                        word.Append(line[++i]);
                        continue;
                    }
                    if (c == '"')
                    {
                        // Quotes inside JSON stay in the word so the text still parses; the quotes
                        // around a plain word are dropped.
                        inQuotes = false;
                        if (depth > 0)
                        {
                            word.Append(c);
                        }
                        continue;
                    }
                    // Inside JSON a backslash and its character are both kept, leaving the escape
                    // for the JSON reader.
                    if (c == '\\' && i + 1 < line.Length)
                    {
                        word.Append(c).Append(line[++i]);
                        continue;
                    }
                    word.Append(c);
                    continue;
                }
                if (c == '"')
                {
                    inQuotes = true;
                    if (depth > 0)
                    {
                        word.Append(c);
                    }
                    else
                    {
                        // Marks a quoted word so that an empty "" still yields an empty word.
                        quotedWord = true;
                    }
                    continue;
                }
                // Whitespace splits words only outside brackets, so {"a": 1} stays one word.
                // Brackets inside quotes are not counted.
                if (char.IsWhiteSpace(c) && depth == 0)
                {
                    if (word.Length > 0 || quotedWord)
                    {
                        words.Add(word.ToString());
                    }
                    word.Clear();
                    quotedWord = false;
                    continue;
                }
                if (c == '{' || c == '[')
                {
                    depth++;
                }
                else if ((c == '}' || c == ']') && depth > 0)
                {
                    depth--;
                }
                word.Append(c);
            }
            if (word.Length > 0 || quotedWord)
            {
                words.Add(word.ToString());
            }
            return words;
        }

        class ExceptionConverter : JsonConverter<Exception>
        {
            public override bool CanConvert(Type typeToConvert)
            {
                // Covers Exception and every type derived from it.
                return typeof(Exception).IsAssignableFrom(typeToConvert);
            }

            public override Exception Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                // Reads a JSON string back as a plain Exception carrying that message.
                return new Exception(reader.GetString());
            }

            public override void Write(Utf8JsonWriter writer, Exception value, JsonSerializerOptions options)
            {
                writer.WriteStringValue(value.GetType().Name + ": " + value.Message);
            }
        }

        class IntPtrConverter : JsonConverter<IntPtr>
        {
            public override IntPtr Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                return new IntPtr(reader.GetInt64());
            }

            public override void Write(Utf8JsonWriter writer, IntPtr value, JsonSerializerOptions options)
            {
                writer.WriteNumberValue(value.ToInt64());
            }
        }
    }
}
