/*
 * Compiles a token list into a Script in two passes over one cursor. The first pass walks the top
 * level: it registers every variable and function signature, skips the tokens of initializers and
 * bodies, and records where each one starts. The second pass jumps back to each recorded start and
 * parses it, so code can refer to names declared further down. Parsing and type checking happen
 * together: each expression becomes a ScriptExpression holding its static type and a delegate over
 * a ScriptFrame, and each statement becomes a delegate that returns true once a return has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALNOFEN.Scripting
{
    /// <summary>
    /// Recursive-descent parser that checks types as it goes and turns the script into delegates.
    /// A first pass reads the top-level declarations and function headers, so that each name can be
    /// used anywhere; a second pass compiles the initializers and function bodies.
    /// </summary>
    internal class ScriptCompiler
    {
        /// <summary>
        /// An identifier followed by one of these operators starts an assignment. A compound
        /// operator is rebuilt as the binary operator named by its first character, so += becomes
        /// +.
        /// </summary>
        private static readonly string[] AssignmentOperators = { "=", "+=", "-=", "*=", "/=", "%=" };

        private readonly List<Token> tokens;
        private readonly FunctionSignature[] requiredFunctions;
        /// <summary>
        /// The shared cursor into tokens. The second pass resets it to each recorded start, so only
        /// one item is parsed at a time.
        /// </summary>
        private int position;

        /// <summary>
        /// Top-level variables of every scope live here, and they share one namespace with
        /// functions; CheckNameFree enforces that.
        /// </summary>
        private readonly Dictionary<string, ScriptVariable> scriptScope = new Dictionary<string, ScriptVariable>();
        private readonly Dictionary<string, ScriptFunction> functions = new Dictionary<string, ScriptFunction>();
        /// <summary>
        /// Types of the script-level variables; a variable's index in this list is its slot in the
        /// runtime context.
        /// </summary>
        private readonly List<Type> scriptVariableTypes = new List<Type>();
        private readonly List<ScriptVariable> declarations = new List<ScriptVariable>();
        private readonly List<ScriptVariable> dependencies = new List<ScriptVariable>();

        // Top-level variables with their initializer's first token (-1 when there is none), in source order.
        private readonly List<KeyValuePair<ScriptVariable, int>> topLevelVariables = new List<KeyValuePair<ScriptVariable, int>>();
        /// <summary>
        /// Each function paired with the token index of the { that opens its body.
        /// </summary>
        private readonly List<KeyValuePair<ScriptFunction, int>> functionBodies = new List<KeyValuePair<ScriptFunction, int>>();

        // State of the function being compiled.
        private List<Dictionary<string, ScriptVariable>> localScopes;
        /// <summary>
        /// Counts local slots across the whole function being compiled. It is not lowered when a
        /// scope closes, so its final value is the number of slots a call needs.
        /// </summary>
        private int localCount;
        private ScriptFunction currentFunction;

        public ScriptCompiler(List<Token> tokens, FunctionSignature[] requiredFunctions)
        {
            this.tokens = tokens;
            this.requiredFunctions = requiredFunctions;
        }

        /// <summary>
        /// Relies on the list ending with an EndOfScript token, at which the parsing loops either
        /// stop or throw.
        /// </summary>
        private Token Current => tokens[position];

        /// <summary>
        /// Clamps to the last token, so looking ahead past the end yields the end token instead of
        /// an index error.
        /// </summary>
        private Token Peek(int offset)
        {
            return tokens[Math.Min(position + offset, tokens.Count - 1)];
        }

        public Script Compile()
        {
            while (Current.kind != TokenKind.EndOfScript)
            {
                ReadTopLevelItem();
            }

            // Initializers are compiled before the function bodies and while no local scopes
            // exist, so their names resolve only against the top level.
            var initializers = new List<Action<ScriptFrame>>();
            foreach (var pair in topLevelVariables)
            {
                Action<ScriptFrame> initializer = CompileInitializer(pair.Key, pair.Value);
                if (initializer != null)
                {
                    initializers.Add(initializer);
                }
            }

            foreach (var pair in functionBodies)
            {
                CompileFunctionBody(pair.Key, pair.Value);
            }

            // Required functions are checked last, after every body has compiled.
            CheckRequiredFunctions();

            return new Script(functions, scriptVariableTypes.ToArray(), initializers, declarations, dependencies);
        }

        #region First pass

        private void ReadTopLevelItem()
        {
            VariableScope scope = VariableScope.Script;
            if (Match(TokenKind.Keyword, "global"))
            {
                scope = VariableScope.Global;
            }
            else if (Match(TokenKind.Keyword, "extern"))
            {
                scope = VariableScope.Extern;
            }

            // Only items without global or extern may be void, because only those items can be
            // functions.
            Type type = ParseType(scope == VariableScope.Script);
            Token name = ExpectIdentifier();

            // A ( after the name makes the item a function. Global and extern items never are, so
            // for them the ( is rejected later by Expect(";").
            if (scope == VariableScope.Script && Current.Is(TokenKind.Operator, "("))
            {
                ReadFunctionHeader(type, name);
                return;
            }

            // Reached by a void script variable such as void x;.
            if (type == typeof(void))
            {
                throw Error(name, $"Variable {name.text} cannot be void");
            }
            CheckNameFree(name);

            ScriptVariable variable;
            if (scope == VariableScope.Script)
            {
                // Script variables get consecutive slots: the first gets 0, the next 1, and so on.
                variable = new ScriptVariable(name.text, type, scope, scriptVariableTypes.Count);
                scriptVariableTypes.Add(type);
            }
            else
            {
                // Battery variables get no slot (-1), because they are reached by name through the
                // GlobalRuntimeContext.
                variable = new ScriptVariable(name.text, type, scope, -1);
                (scope == VariableScope.Global ? declarations : dependencies).Add(variable);
            }
            scriptScope.Add(name.text, variable);

            int initializerStart = -1;
            if (Current.Is(TokenKind.Operator, "="))
            {
                if (scope == VariableScope.Extern)
                {
                    throw Error(Current, $"Extern variable {name.text} is set by an earlier stage and cannot have an initial value");
                }
                // The initializer is skipped for now and parsed in the second pass, so it can call
                // functions declared further down.
                position++;
                initializerStart = position;
                SkipToStatementEnd();
            }
            Expect(";");

            topLevelVariables.Add(new KeyValuePair<ScriptVariable, int>(variable, initializerStart));
        }

        private void ReadFunctionHeader(Type returnType, Token name)
        {
            CheckNameFree(name);
            // ParseCall looks up built-ins before script functions, so a script function with a
            // built-in's name could never be called; such a name is refused here.
            if (ScriptBuiltins.Exists(name.text))
            {
                throw Error(name, $"{name.text} is a built-in function");
            }

            Expect("(");
            var parameterTypes = new List<Type>();
            var parameterNames = new List<string>();
            if (!Current.Is(TokenKind.Operator, ")"))
            {
                do
                {
                    Type type = ParseType(false);
                    Token parameter = ExpectIdentifier();
                    if (parameterNames.Contains(parameter.text))
                    {
                        throw Error(parameter, $"Parameter {parameter.text} is declared twice");
                    }
                    parameterTypes.Add(type);
                    parameterNames.Add(parameter.text);
                }
                while (Match(TokenKind.Operator, ","));
            }
            Expect(")");

            // The function is registered before any body is compiled, so bodies can call functions
            // declared later, and a function can call itself.
            var function = new ScriptFunction(name.text, returnType, parameterTypes.ToArray(), parameterNames.ToArray(), name);
            functions.Add(name.text, function);

            if (!Current.Is(TokenKind.Operator, "{"))
            {
                throw Error(Current, $"Expected {{ to begin function {name.text} but found {Current}");
            }
            // The body is skipped for now, and the position of its { is kept for
            // CompileFunctionBody.
            functionBodies.Add(new KeyValuePair<ScriptFunction, int>(function, position));
            SkipBlock();
        }

        private void CheckNameFree(Token name)
        {
            if (scriptScope.ContainsKey(name.text) || functions.ContainsKey(name.text))
            {
                throw Error(name, $"{name.text} is already declared");
            }
        }

        /// <summary>
        /// Skips to the ; that ends a top-level initializer. depth counts open ( and {, so a ;
        /// inside them does not stop the scan. An unmatched ) or } does stop it, and that token is
        /// left for Expect(";") to report.
        /// </summary>
        private void SkipToStatementEnd()
        {
            int depth = 0;
            while (true)
            {
                Token token = Current;
                if (token.kind == TokenKind.EndOfScript || (depth == 0 && token.Is(TokenKind.Operator, ";")))
                {
                    return;
                }
                if (token.Is(TokenKind.Operator, "(") || token.Is(TokenKind.Operator, "{"))
                {
                    depth++;
                }
                else if (token.Is(TokenKind.Operator, ")") || token.Is(TokenKind.Operator, "}"))
                {
                    depth--;
                    if (depth < 0)
                    {
                        return;
                    }
                }
                position++;
            }
        }

        private void SkipBlock()
        {
            // Starts on the opening {. For { a { b } c } the depth runs 1, 2, 1, 0, and the loop
            // ends with the cursor just after the last }.
            Token open = Current;
            int depth = 0;
            do
            {
                Token token = Current;
                if (token.kind == TokenKind.EndOfScript)
                {
                    throw Error(token, $"Missing }} to close the {{ on line {open.line}, column {open.column}");
                }
                if (token.Is(TokenKind.Operator, "{"))
                {
                    depth++;
                }
                else if (token.Is(TokenKind.Operator, "}"))
                {
                    depth--;
                }
                position++;
            }
            while (depth > 0);
        }

        private void CheckRequiredFunctions()
        {
            foreach (FunctionSignature signature in requiredFunctions)
            {
                if (!functions.TryGetValue(signature.identifier, out ScriptFunction function))
                {
                    throw Error(tokens[tokens.Count - 1], $"Missing required function {signature}");
                }

                // Types must match exactly. A script function taking an int does not satisfy a
                // required double argument, and the return type is compared the same way.
                if (function.returnType != signature.returnType || !function.parameterTypes.SequenceEqual(signature.argumentTypes))
                {
                    throw Error(function.nameToken, $"Function {signature.identifier} must be declared as {signature}");
                }
            }
        }

        #endregion

        #region Second pass: top level and functions

        private Action<ScriptFrame> CompileInitializer(ScriptVariable variable, int initializerStart)
        {
            ScriptExpression initial = null;
            if (initializerStart >= 0)
            {
                position = initializerStart;
                Token start = Current;
                initial = ParseExpression();
                // Coerce lets an int initializer fill a double variable; any other type mismatch
                // is a compile error.
                initial = Coerce(initial, variable.type, start);
                Expect(";");
            }

            if (variable.scope == VariableScope.Script)
            {
                // With no initializer, the slot keeps the default that PrepareScript put in it, so
                // there is nothing to run.
                if (initial == null)
                {
                    return null;
                }
                int index = variable.index;
                Func<ScriptFrame, object> evaluate = initial.evaluate;
                // The slot index and the evaluator are captured now, so the delegate does no
                // lookup by name at run time.
                return frame => frame.context.scriptVariables[index] = evaluate(frame);
            }

            if (variable.scope == VariableScope.Global)
            {
                Func<ScriptFrame, object> evaluate = initial?.evaluate;
                return frame =>
                {
                    GlobalRuntimeContext global = frame.context.globalContext;
                    // A global that is already set, for example by an earlier stage, keeps its
                    // value and its initializer does not run; only its type is checked.
                    if (global.VariableExists(variable.name))
                    {
                        Type existing = global.GetVariableType(variable.name);
                        // Unlike the extern check in PrepareScript, this check requires exactly
                        // the same type.
                        if (existing != variable.type)
                        {
                            throw new ScriptRuntimeException(
                                $"Global variable \"{variable.name}\" is declared {ScriptValues.TypeName(variable.type)} but already holds {ScriptValues.WithArticle(existing)}");
                        }
                        return;
                    }
                    object value = evaluate != null ? evaluate(frame) : ScriptVariable.DefaultValue(variable.type);
                    global.DeclareVariable(variable.name, variable.type, value);
                };
            }

            // Extern variables have no initializer; PrepareScript checks them instead.
            return null;
        }

        private void CompileFunctionBody(ScriptFunction function, int bodyStart)
        {
            position = bodyStart;
            currentFunction = function;
            localScopes = new List<Dictionary<string, ScriptVariable>>();
            localCount = 0;

            // Parameters take slots 0 to n-1 in declaration order and sit in the outermost scope,
            // below the body's own block scope.
            var parameters = new Dictionary<string, ScriptVariable>();
            for (int i = 0; i < function.parameterNames.Length; i++)
            {
                parameters.Add(function.parameterNames[i], new ScriptVariable(function.parameterNames[i], function.parameterTypes[i], VariableScope.Local, localCount++));
            }
            localScopes.Add(parameters);

            // ParseBlock adds a scope of its own, so the body's locals sit above the parameters,
            // and the name check in ParseLocalDeclaration sees both.
            function.body = ParseBlock();
            function.localCount = localCount;

            localScopes = null;
            currentFunction = null;
        }

        #endregion

        #region Statements

        /// <summary>
        /// Turns a { } block into one delegate. The block stops at the first statement that returns
        /// true and passes the true up; this is how a return leaves nested blocks and loops.
        /// </summary>
        private Func<ScriptFrame, bool> ParseBlock()
        {
            Expect("{");
            localScopes.Add(new Dictionary<string, ScriptVariable>());

            var statements = new List<Func<ScriptFrame, bool>>();
            while (!Current.Is(TokenKind.Operator, "}"))
            {
                if (Current.kind == TokenKind.EndOfScript)
                {
                    throw Error(Current, "Expected } but found end of script");
                }
                statements.Add(ParseStatement());
            }
            position++;
            // Names declared in the block go out of scope here, but their slots stay counted.
            localScopes.RemoveAt(localScopes.Count - 1);

            Func<ScriptFrame, bool>[] body = statements.ToArray();
            return frame =>
            {
                foreach (Func<ScriptFrame, bool> statement in body)
                {
                    if (statement(frame))
                    {
                        return true;
                    }
                }
                return false;
            };
        }

        /// <summary>The body of an if, else, while or for: a statement in a scope of its own.</summary>
        private Func<ScriptFrame, bool> ParseEmbeddedStatement()
        {
            // A single declaration used as a body, as in if (a) int x = 1;, gets a scope that ends
            // with that statement.
            localScopes.Add(new Dictionary<string, ScriptVariable>());
            Func<ScriptFrame, bool> statement = ParseStatement();
            localScopes.RemoveAt(localScopes.Count - 1);
            return statement;
        }

        private Func<ScriptFrame, bool> ParseStatement()
        {
            Token token = Current;

            if (token.Is(TokenKind.Operator, "{"))
            {
                return ParseBlock();
            }

            if (token.Is(TokenKind.Operator, ";"))
            {
                position++;
                // An empty statement does nothing and never returns.
                return frame => false;
            }

            if (token.kind == TokenKind.Keyword)
            {
                switch (token.text)
                {
                    case "if":
                        return ParseIf();
                    case "while":
                        return ParseWhile();
                    case "for":
                        return ParseFor();
                    case "return":
                        return ParseReturn();
                    case "global":
                    case "extern":
                        throw Error(token, $"{token.text} variables are declared at the top of the script, outside functions");
                    case "void":
                        throw Error(token, "Functions are declared at the top of the script, not inside other functions");
                }

                // A leading type keyword means a local declaration. Any other keyword, such as
                // true, falls through to an expression statement.
                if (IsTypeKeyword(token))
                {
                    Func<ScriptFrame, bool> declaration = ParseLocalDeclaration();
                    Expect(";");
                    return declaration;
                }
            }

            Func<ScriptFrame, bool> expressionStatement = ParseExpressionStatement();
            Expect(";");
            return expressionStatement;
        }

        private Func<ScriptFrame, bool> ParseExpressionStatement()
        {
            Token start = Current;
            ScriptExpression expression = ParseExpression();
            // isStatement is set only by assignments, calls and increments, and parentheses clear
            // it. So (x = 1); is rejected, just as x + 1; is.
            if (!expression.isStatement)
            {
                throw Error(start, "Only an assignment, a call, an increment or a decrement can be used as a statement");
            }
            Func<ScriptFrame, object> evaluate = expression.evaluate;
            return frame =>
            {
                evaluate(frame);
                return false;
            };
        }

        private Func<ScriptFrame, bool> ParseLocalDeclaration()
        {
            Type type = ParseType(false);
            Token name = ExpectIdentifier();
            // Every enclosing local scope, parameters included, is checked, so a local cannot
            // shadow another local or a parameter. It can still hide a top-level name.
            foreach (Dictionary<string, ScriptVariable> scope in localScopes)
            {
                if (scope.ContainsKey(name.text))
                {
                    throw Error(name, $"{name.text} is already declared");
                }
            }

            ScriptExpression initial = null;
            // The initializer is parsed before the variable is added, so in int x = x + 1; the
            // right-hand x must refer to an outer or top-level x.
            if (Match(TokenKind.Operator, "="))
            {
                Token start = Current;
                initial = Coerce(ParseExpression(), type, start);
            }

            var variable = new ScriptVariable(name.text, type, VariableScope.Local, localCount++);
            localScopes[localScopes.Count - 1].Add(name.text, variable);

            int index = variable.index;
            if (initial == null)
            {
                // The default is written each time the statement runs, so a declaration inside a
                // loop resets the variable on every pass.
                object defaultValue = ScriptVariable.DefaultValue(type);
                return frame =>
                {
                    frame.locals[index] = defaultValue;
                    return false;
                };
            }

            Func<ScriptFrame, object> evaluate = initial.evaluate;
            return frame =>
            {
                frame.locals[index] = evaluate(frame);
                return false;
            };
        }

        private Func<ScriptFrame, bool> ParseIf()
        {
            position++;
            Expect("(");
            Func<ScriptFrame, object> condition = ParseCondition();
            Expect(")");
            Func<ScriptFrame, bool> then = ParseEmbeddedStatement();
            Func<ScriptFrame, bool> otherwise = null;
            if (Match(TokenKind.Keyword, "else"))
            {
                otherwise = ParseEmbeddedStatement();
            }

            return frame =>
            {
                // The taken branch's result is returned, so a return inside either branch ends the
                // function.
                if ((bool)condition(frame))
                {
                    return then(frame);
                }
                // With no else, a false condition just continues with the next statement.
                return otherwise != null && otherwise(frame);
            };
        }

        private Func<ScriptFrame, bool> ParseWhile()
        {
            position++;
            Expect("(");
            Func<ScriptFrame, object> condition = ParseCondition();
            Expect(")");
            Func<ScriptFrame, bool> body = ParseEmbeddedStatement();

            return frame =>
            {
                // The condition is evaluated before each pass, and a return in the body ends both
                // the loop and the function.
                while ((bool)condition(frame))
                {
                    if (body(frame))
                    {
                        return true;
                    }
                }
                return false;
            };
        }

        private Func<ScriptFrame, bool> ParseFor()
        {
            position++;
            Expect("(");
            // The loop gets a scope of its own, so a variable declared in the initializer is
            // visible in the condition, the iterators and the body, and is gone after the loop.
            localScopes.Add(new Dictionary<string, ScriptVariable>());

            Func<ScriptFrame, bool> initializer = null;
            if (!Current.Is(TokenKind.Operator, ";"))
            {
                initializer = IsTypeKeyword(Current) ? ParseLocalDeclaration() : ParseExpressionStatement();
            }
            Expect(";");

            Func<ScriptFrame, object> condition = null;
            if (!Current.Is(TokenKind.Operator, ";"))
            {
                // An omitted condition stays null and counts as true, so for (;;) runs until a
                // return.
                condition = ParseCondition();
            }
            Expect(";");

            var iterators = new List<Func<ScriptFrame, bool>>();
            if (!Current.Is(TokenKind.Operator, ")"))
            {
                do
                {
                    // Iterators are comma-separated statement expressions, run in order after each
                    // pass of the body.
                    iterators.Add(ParseExpressionStatement());
                }
                while (Match(TokenKind.Operator, ","));
            }
            Expect(")");

            Func<ScriptFrame, bool> body = ParseEmbeddedStatement();
            localScopes.RemoveAt(localScopes.Count - 1);

            Func<ScriptFrame, bool>[] steps = iterators.ToArray();
            return frame =>
            {
                if (initializer != null)
                {
                    initializer(frame);
                }
                while (condition == null || (bool)condition(frame))
                {
                    if (body(frame))
                    {
                        return true;
                    }
                    foreach (Func<ScriptFrame, bool> step in steps)
                    {
                        step(frame);
                    }
                }
                return false;
            };
        }

        private Func<ScriptFrame, bool> ParseReturn()
        {
            Token token = Current;
            position++;

            // In a void function a bare return; ends the function with no value.
            if (currentFunction.returnType == typeof(void))
            {
                if (!Current.Is(TokenKind.Operator, ";"))
                {
                    throw Error(Current, $"Function {currentFunction.name} is void and cannot return a value");
                }
                position++;
                return frame => true;
            }

            if (Current.Is(TokenKind.Operator, ";"))
            {
                throw Error(token, $"Function {currentFunction.name} must return {ScriptValues.WithArticle(currentFunction.returnType)}");
            }

            Token start = Current;
            // The value is coerced to the return type, so return 1; in a double function yields
            // 1.0.
            Func<ScriptFrame, object> value = Coerce(ParseExpression(), currentFunction.returnType, start).evaluate;
            Expect(";");
            return frame =>
            {
                // The value travels back in the frame, and the true result stops every enclosing
                // block.
                frame.returnValue = value(frame);
                return true;
            };
        }

        private Func<ScriptFrame, object> ParseCondition()
        {
            Token start = Current;
            ScriptExpression condition = ParseExpression();
            // There is no conversion to bool, so an int condition such as while (n) is a compile
            // error.
            if (condition.type != typeof(bool))
            {
                throw Error(start, $"A condition must be a bool, not {ScriptValues.WithArticle(condition.type)}");
            }
            return condition.evaluate;
        }

        #endregion

        #region Expressions

        private ScriptExpression ParseExpression()
        {
            // Two-token lookahead decides on an assignment, whose right side is parsed by
            // ParseExpression again. So a = b = 3 assigns b first, then a. Anywhere else, an
            // assignment is reached only inside parentheses or as a call argument.
            if (Current.kind == TokenKind.Identifier && Peek(1).kind == TokenKind.Operator && AssignmentOperators.Contains(Peek(1).text))
            {
                return ParseAssignment();
            }
            return ParseOr();
        }

        private ScriptExpression ParseAssignment()
        {
            Token name = Current;
            ScriptVariable variable = ResolveWritable(name);
            position++;
            Token op = Current;
            position++;
            Token valueStart = Current;
            ScriptExpression value = ParseExpression();

            ScriptExpression result;
            if (op.text == "=")
            {
                result = Coerce(value, variable.type, valueStart);
            }
            else
            {
                // In the compound form, x op= v becomes x op v, and the result must then fit the
                // variable's type. For an int x, x += 2.5 gives a double and is rejected, while x
                // *= 2 stays an int.
                var current = new ScriptExpression(variable.type, frame => variable.Get(frame), variable);
                result = Coerce(BuildBinary(op, op.text.Substring(0, 1), current, value), variable.type, op);
            }

            Func<ScriptFrame, object> evaluate = result.evaluate;
            return new ScriptExpression(variable.type, frame =>
            {
                // The expression's value is the converted value that was stored.
                object assigned = evaluate(frame);
                variable.Set(frame, assigned);
                return assigned;
            }, null, true);
        }

        /// <summary>
        /// Precedence climbs from || (lowest) through &amp;&amp;, equality, comparison, additive
        /// and multiplicative to unary. Each while loop makes its level left-associative, so 10 - 4
        /// - 3 is (10 - 4) - 3 = 3.
        /// </summary>
        private ScriptExpression ParseOr()
        {
            ScriptExpression left = ParseAnd();
            while (Current.Is(TokenKind.Operator, "||"))
            {
                Token op = Current;
                position++;
                left = BuildLogical(op, left, ParseAnd());
            }
            return left;
        }

        private ScriptExpression ParseAnd()
        {
            ScriptExpression left = ParseEquality();
            while (Current.Is(TokenKind.Operator, "&&"))
            {
                Token op = Current;
                position++;
                left = BuildLogical(op, left, ParseEquality());
            }
            return left;
        }

        private ScriptExpression ParseEquality()
        {
            ScriptExpression left = ParseComparison();
            while (Current.Is(TokenKind.Operator, "==") || Current.Is(TokenKind.Operator, "!="))
            {
                Token op = Current;
                position++;
                left = BuildBinary(op, op.text, left, ParseComparison());
            }
            return left;
        }

        private ScriptExpression ParseComparison()
        {
            ScriptExpression left = ParseAdditive();
            while (Current.kind == TokenKind.Operator && (Current.text == "<" || Current.text == ">" || Current.text == "<=" || Current.text == ">="))
            {
                Token op = Current;
                position++;
                left = BuildBinary(op, op.text, left, ParseAdditive());
            }
            return left;
        }

        private ScriptExpression ParseAdditive()
        {
            ScriptExpression left = ParseMultiplicative();
            while (Current.Is(TokenKind.Operator, "+") || Current.Is(TokenKind.Operator, "-"))
            {
                Token op = Current;
                position++;
                left = BuildBinary(op, op.text, left, ParseMultiplicative());
            }
            return left;
        }

        private ScriptExpression ParseMultiplicative()
        {
            ScriptExpression left = ParseUnary();
            while (Current.kind == TokenKind.Operator && (Current.text == "*" || Current.text == "/" || Current.text == "%"))
            {
                Token op = Current;
                position++;
                left = BuildBinary(op, op.text, left, ParseUnary());
            }
            return left;
        }

        private ScriptExpression ParseUnary()
        {
            Token op = Current;
            if (op.kind != TokenKind.Operator)
            {
                return ParsePostfix();
            }

            switch (op.text)
            {
                case "-":
                {
                    position++;
                    ScriptExpression operand = ParseUnary();
                    if (operand.type == typeof(int))
                    {
                        // Negation wraps instead of throwing: -(int.MinValue) stays int.MinValue.
                        return new ScriptExpression(typeof(int), frame => unchecked(-(int)operand.evaluate(frame)));
                    }
                    if (operand.type == typeof(double))
                    {
                        return new ScriptExpression(typeof(double), frame => -(double)operand.evaluate(frame));
                    }
                    throw Error(op, $"Operator - cannot be applied to {ScriptValues.WithArticle(operand.type)}");
                }
                case "!":
                {
                    position++;
                    ScriptExpression operand = ParseUnary();
                    if (operand.type != typeof(bool))
                    {
                        throw Error(op, $"Operator ! cannot be applied to {ScriptValues.WithArticle(operand.type)}");
                    }
                    return new ScriptExpression(typeof(bool), frame => !(bool)operand.evaluate(frame));
                }
                // Prefix ++ and -- take only a bare name, which is resolved as writable, so an
                // extern variable is refused.
                case "++":
                case "--":
                {
                    position++;
                    Token name = Current;
                    if (name.kind != TokenKind.Identifier)
                    {
                        throw Error(name, $"Operator {op.text} needs a variable");
                    }
                    position++;
                    return BuildIncrement(op, ResolveWritable(name), true);
                }
                case "(":
                    // A ( followed by a type keyword and ) is a cast; any other ( is left to
                    // ParsePrimary as grouping.
                    if (IsTypeKeyword(Peek(1)) && Peek(2).Is(TokenKind.Operator, ")"))
                    {
                        return ParseCast();
                    }
                    break;
            }

            return ParsePostfix();
        }

        private ScriptExpression ParseCast()
        {
            Token open = Current;
            position++;
            Type target = ParseType(false);
            Expect(")");
            // The operand is a unary expression, so a cast binds tighter than any binary operator:
            // (int)2.7 + 1 is 2 + 1 = 3.
            ScriptExpression operand = ParseUnary();

            if (operand.type == target)
            {
                return operand;
            }
            if (target == typeof(int) && operand.type == typeof(double))
            {
                return new ScriptExpression(typeof(int), frame =>
                {
                    double value = (double)operand.evaluate(frame);
                    // The cast truncates toward zero, so the bounds sit just outside the int
                    // range. 2147483647.9 casts to 2147483647 and -2147483648.9 to -2147483648.
                    if (double.IsNaN(value) || value >= 2147483648.0 || value <= -2147483649.0)
                    {
                        throw new ScriptRuntimeException($"{value} does not fit in an int");
                    }
                    return (int)value;
                });
            }
            if (target == typeof(double) && operand.type == typeof(int))
            {
                return new ScriptExpression(typeof(double), frame => (double)(int)operand.evaluate(frame));
            }
            // bool and string can only be cast to their own type.
            throw Error(open, $"Cannot cast {ScriptValues.WithArticle(operand.type)} to {ScriptValues.TypeName(target)}");
        }

        private ScriptExpression ParsePostfix()
        {
            Token name = Current;
            ScriptExpression primary = ParsePrimary();
            if (Current.Is(TokenKind.Operator, "++") || Current.Is(TokenKind.Operator, "--"))
            {
                Token op = Current;
                // primary.variable is set only for a bare variable name, so f()++ and (x)++ are
                // refused. The name token is resolved again, this time as writable.
                if (primary.variable == null)
                {
                    throw Error(op, $"Operator {op.text} needs a variable");
                }
                position++;
                return BuildIncrement(op, ResolveWritable(name), false);
            }
            return primary;
        }

        private ScriptExpression ParsePrimary()
        {
            Token token = Current;
            switch (token.kind)
            {
                case TokenKind.IntLiteral:
                {
                    position++;
                    // The literal is boxed once at compile time, and that same object is returned
                    // on each evaluation.
                    object value = token.value;
                    return new ScriptExpression(typeof(int), frame => value);
                }
                case TokenKind.DoubleLiteral:
                {
                    position++;
                    object value = token.value;
                    return new ScriptExpression(typeof(double), frame => value);
                }
                case TokenKind.StringLiteral:
                {
                    position++;
                    object value = token.value;
                    return new ScriptExpression(typeof(string), frame => value);
                }
                case TokenKind.Keyword:
                    if (token.text == "true" || token.text == "false")
                    {
                        position++;
                        object value = token.text == "true";
                        return new ScriptExpression(typeof(bool), frame => value);
                    }
                    break;
                case TokenKind.Identifier:
                    // A name followed by ( is a call; otherwise the name must be a variable in
                    // scope.
                    if (Peek(1).Is(TokenKind.Operator, "("))
                    {
                        return ParseCall();
                    }
                    position++;
                    ScriptVariable variable = Resolve(token);
                    return new ScriptExpression(variable.type, frame => variable.Get(frame), variable);
                case TokenKind.Operator:
                    if (token.text == "(")
                    {
                        position++;
                        ScriptExpression inner = ParseExpression();
                        Expect(")");
                        // Grouping keeps the type and the evaluator but drops the variable link
                        // and the statement flag.
                        return new ScriptExpression(inner.type, inner.evaluate, null, false);
                    }
                    break;
            }

            throw Error(token, $"Expected a value but found {token}");
        }

        private ScriptExpression ParseCall()
        {
            Token name = Current;
            position++;
            Expect("(");

            var arguments = new List<ScriptExpression>();
            var argumentTokens = new List<Token>();
            if (!Current.Is(TokenKind.Operator, ")"))
            {
                do
                {
                    argumentTokens.Add(Current);
                    arguments.Add(ParseExpression());
                }
                while (Match(TokenKind.Operator, ","));
            }
            Expect(")");

            // Built-ins take precedence over script functions. Their arguments are not coerced,
            // because ResultType already requires int or double and Call reads both.
            if (ScriptBuiltins.Exists(name.text))
            {
                Type[] argumentTypes = arguments.Select(x => x.type).ToArray();
                Type resultType = ScriptBuiltins.ResultType(name.text, argumentTypes, out int arity);
                if (resultType == null)
                {
                    throw Error(name, $"{name.text} takes {arity} numeric argument{(arity == 1 ? "" : "s")}");
                }
                // Arguments are evaluated left to right into a new array on each call.
                Func<ScriptFrame, object>[] builtinArguments = arguments.Select(x => x.evaluate).ToArray();
                string builtin = name.text;
                return new ScriptExpression(resultType, frame =>
                    ScriptBuiltins.Call(builtin, resultType, builtinArguments.Select(x => x(frame)).ToArray()), null, true);
            }

            if (!functions.TryGetValue(name.text, out ScriptFunction function))
            {
                throw Error(name, $"Unknown function {name.text}");
            }
            if (arguments.Count != function.parameterTypes.Length)
            {
                throw Error(name, $"Function {name.text} takes {function.parameterTypes.Length} arguments, not {arguments.Count}");
            }

            var evaluators = new Func<ScriptFrame, object>[arguments.Count];
            for (int i = 0; i < arguments.Count; i++)
            {
                // Each argument is coerced to its parameter type, so an int argument can fill a
                // double parameter; any other mismatch fails at compile time.
                evaluators[i] = Coerce(arguments[i], function.parameterTypes[i], argumentTokens[i]).evaluate;
            }

            return new ScriptExpression(function.returnType, frame =>
            {
                var values = new object[evaluators.Length];
                for (int i = 0; i < evaluators.Length; i++)
                {
                    values[i] = evaluators[i](frame);
                }
                // The callee runs one level deeper than the caller's frame.
                return function.Invoke(frame.context, values, frame.depth + 1);
            }, null, true);
        }

        private ScriptExpression BuildIncrement(Token op, ScriptVariable variable, bool prefix)
        {
            if (variable.type != typeof(int) && variable.type != typeof(double))
            {
                throw Error(op, $"Operator {op.text} cannot be applied to {ScriptValues.WithArticle(variable.type)}");
            }

            int delta = op.text == "++" ? 1 : -1;
            bool isInt = variable.type == typeof(int);
            // Prefix forms give the new value and postfix forms the old one: with i at 5, j = i++
            // sets j to 5 and i to 6. Int steps wrap at the int limits, and double steps add or
            // subtract 1.0.
            return new ScriptExpression(variable.type, frame =>
            {
                object before = variable.Get(frame);
                object after = isInt ? (object)unchecked((int)before + delta) : (double)before + delta;
                variable.Set(frame, after);
                return prefix ? after : before;
            }, null, true);
        }

        private ScriptExpression BuildLogical(Token op, ScriptExpression left, ScriptExpression right)
        {
            if (left.type != typeof(bool) || right.type != typeof(bool))
            {
                throw Error(op, $"Operator {op.text} needs two bools, not {ScriptValues.TypeName(left.type)} and {ScriptValues.TypeName(right.type)}");
            }
            if (op.text == "&&")
            {
                // C# && and || short-circuit, so the right side is not evaluated when the left
                // side already decides the result.
                return new ScriptExpression(typeof(bool), frame => (bool)left.evaluate(frame) && (bool)right.evaluate(frame));
            }
            return new ScriptExpression(typeof(bool), frame => (bool)left.evaluate(frame) || (bool)right.evaluate(frame));
        }

        private ScriptExpression BuildBinary(Token at, string op, ScriptExpression left, ScriptExpression right)
        {
            Func<ScriptFrame, object> l = left.evaluate;
            Func<ScriptFrame, object> r = right.evaluate;
            bool numeric = IsNumber(left.type) && IsNumber(right.type);
            bool bothInt = left.type == typeof(int) && right.type == typeof(int);

            switch (op)
            {
                case "+":
                    // A string on either side makes + concatenate both operands as formatted by
                    // ScriptValues.FormatValue; a void call cannot be one of the operands.
                    if (left.type == typeof(string) || right.type == typeof(string))
                    {
                        if (left.type == typeof(void) || right.type == typeof(void))
                        {
                            break;
                        }
                        return new ScriptExpression(typeof(string), frame => ScriptValues.FormatValue(l(frame)) + ScriptValues.FormatValue(r(frame)));
                    }
                    // Numeric + shares the arithmetic path of the other operators.
                    goto case "*";
                case "-":
                case "*":
                case "/":
                case "%":
                    if (!numeric)
                    {
                        break;
                    }
                    // Two ints give int arithmetic, and any double makes both sides double: 7 / 2
                    // is 3, while 7 / 2.0 is 3.5.
                    if (bothInt)
                    {
                        return new ScriptExpression(typeof(int), frame => IntArithmetic(op, (int)l(frame), (int)r(frame)));
                    }
                    return new ScriptExpression(typeof(double), frame => DoubleArithmetic(op, ToDouble(l(frame)), ToDouble(r(frame))));
                case "<":
                case ">":
                case "<=":
                case ">=":
                    if (!numeric)
                    {
                        break;
                    }
                    // Comparisons are done on doubles, which represent every int exactly.
                    return new ScriptExpression(typeof(bool), frame => Compare(op, ToDouble(l(frame)), ToDouble(r(frame))));
                case "==":
                case "!=":
                {
                    // Numbers compare across int and double, so 1 == 1.0 is true. Other types must
                    // match exactly, so a bool is never compared with a string.
                    bool same = numeric || (left.type == right.type && left.type != typeof(void));
                    if (!same)
                    {
                        break;
                    }
                    bool negate = op == "!=";
                    if (numeric)
                    {
                        return new ScriptExpression(typeof(bool), frame => (ToDouble(l(frame)) == ToDouble(r(frame))) != negate);
                    }
                    // object.Equals compares bool and string values by content.
                    return new ScriptExpression(typeof(bool), frame => Equals(l(frame), r(frame)) != negate);
                }
            }

            throw Error(at, $"Operator {op} cannot be applied to {ScriptValues.TypeName(left.type)} and {ScriptValues.TypeName(right.type)}");
        }

        private static object IntArithmetic(string op, int a, int b)
        {
            switch (op)
            {
                case "+":
                    // Integer overflow wraps: int.MaxValue + 1 gives int.MinValue.
                    return unchecked(a + b);
                case "-":
                    return unchecked(a - b);
                case "*":
                    return unchecked(a * b);
                case "/":
                    if (b == 0)
                    {
                        throw new ScriptRuntimeException("Division by zero");
                    }
                    // Division truncates toward zero, so -7 / 2 is -3. Division by -1 is done as a
                    // negation, because int.MinValue / -1 throws in C# even in an unchecked
                    // context; the negation wraps back to int.MinValue.
                    return b == -1 ? unchecked(-a) : a / b;
                default:
                    if (b == 0)
                    {
                        throw new ScriptRuntimeException("Division by zero");
                    }
                    // Any remainder by -1 is 0, which also avoids the same exception for
                    // int.MinValue % -1. Otherwise the sign follows the dividend, so -7 % 2 is -1.
                    return b == -1 ? 0 : a % b;
            }
        }

        private static object DoubleArithmetic(string op, double a, double b)
        {
            switch (op)
            {
                case "+":
                    return a + b;
                case "-":
                    return a - b;
                case "*":
                    return a * b;
                case "/":
                    // Double division by zero is not an error; it gives an infinity or NaN.
                    return a / b;
                default:
                    return a % b;
            }
        }

        /// <summary>
        /// Any comparison involving NaN is false.
        /// </summary>
        private static bool Compare(string op, double a, double b)
        {
            switch (op)
            {
                case "<":
                    return a < b;
                case ">":
                    return a > b;
                case "<=":
                    return a <= b;
                default:
                    return a >= b;
            }
        }

        private static bool IsNumber(Type type)
        {
            return type == typeof(int) || type == typeof(double);
        }

        private static double ToDouble(object value)
        {
            // A boxed int cannot be unboxed directly as a double, so it is unboxed as an int first
            // and then widened.
            return value is int i ? i : (double)value;
        }

        /// <summary>Checks that the expression can be stored in <paramref name="target"/>, widening an int to a double.</summary>
        private ScriptExpression Coerce(ScriptExpression expression, Type target, Token at)
        {
            // Only int to double widens automatically. The wrapper drops the variable link but
            // keeps the statement flag, so a widened call is still a valid statement.
            if (expression.type == target)
            {
                return expression;
            }
            if (expression.type == typeof(int) && target == typeof(double))
            {
                Func<ScriptFrame, object> evaluate = expression.evaluate;
                return new ScriptExpression(typeof(double), frame => (double)(int)evaluate(frame), null, expression.isStatement);
            }
            throw Error(at, $"Cannot use {ScriptValues.WithArticle(expression.type)} where {ScriptValues.WithArticle(target)} is expected");
        }

        #endregion

        #region Tokens and names

        private ScriptVariable Resolve(Token name)
        {
            if (localScopes != null)
            {
                // The innermost scope is searched first and the top level last, so a local hides a
                // script, global or extern variable of the same name.
                for (int i = localScopes.Count - 1; i >= 0; i--)
                {
                    if (localScopes[i].TryGetValue(name.text, out ScriptVariable local))
                    {
                        return local;
                    }
                }
            }
            if (scriptScope.TryGetValue(name.text, out ScriptVariable variable))
            {
                return variable;
            }
            throw Error(name, $"Unknown variable {name.text}");
        }

        private ScriptVariable ResolveWritable(Token name)
        {
            ScriptVariable variable = Resolve(name);
            // Variables whose IsReadOnly is set cannot be assigned or incremented, and this is
            // checked at compile time.
            if (variable.IsReadOnly)
            {
                throw Error(name, $"Extern variable {name.text} is read-only; declare it global to set it");
            }
            return variable;
        }

        private static bool IsTypeKeyword(Token token)
        {
            return token.kind == TokenKind.Keyword
                && (token.text == "bool" || token.text == "int" || token.text == "double" || token.text == "string");
        }

        private Type ParseType(bool allowVoid)
        {
            Token token = Current;
            // void is accepted only when allowVoid is set, which happens only for top-level items;
            // parameters, locals and casts refuse it.
            if (token.kind == TokenKind.Keyword)
            {
                switch (token.text)
                {
                    case "bool":
                        position++;
                        return typeof(bool);
                    case "int":
                        position++;
                        return typeof(int);
                    case "double":
                        position++;
                        return typeof(double);
                    case "string":
                        position++;
                        return typeof(string);
                    case "void":
                        if (allowVoid)
                        {
                            position++;
                            return typeof(void);
                        }
                        break;
                }
            }
            throw Error(token, $"Expected a type (bool, int, double or string{(allowVoid ? " or void" : "")}) but found {token}");
        }

        private Token ExpectIdentifier()
        {
            Token token = Current;
            if (token.kind != TokenKind.Identifier)
            {
                throw Error(token, $"Expected a name but found {token}");
            }
            position++;
            return token;
        }

        private void Expect(string op)
        {
            if (!Match(TokenKind.Operator, op))
            {
                throw Error(Current, $"Expected {op} but found {Current}");
            }
        }

        /// <summary>
        /// Advances only on a match, so callers can test for optional tokens such as else or ,
        /// without consuming anything else.
        /// </summary>
        private bool Match(TokenKind kind, string text)
        {
            if (Current.Is(kind, text))
            {
                position++;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the exception instead of throwing it, so call sites write throw Error(...) and
        /// the compiler can see that the path ends there.
        /// </summary>
        private static ScriptParsingException Error(Token at, string message)
        {
            return new ScriptParsingException(at.line, at.column, message);
        }

        #endregion
    }
}
