/*
 * Turns script text into a list of tokens in one left-to-right pass, tracking the 1-based line and
 * column of each token and of each ScriptParsingException. A letter or underscore starts an
 * identifier or keyword. A digit, or a dot before a digit, starts a number read by LexNumber. A
 * double quote starts a string read by LexString. Anything else must match an entry in Operators.
 * The helpers advance the shared position by ref, and Lex then moves the column by the characters
 * they consumed. The list always ends with one EndOfScript token.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace RALNOFEN.Scripting
{
    /// <summary>Splits script text into tokens, skipping white space and // comments.</summary>
    internal static class ScriptLexer
    {
        private static readonly HashSet<string> Keywords = new HashSet<string>
        {
            "bool", "int", "double", "string", "void", "true", "false",
            "if", "else", "while", "for", "return", "global", "extern"
        };

        // Longest first, so that "<=" is read before "<".
        private static readonly string[] Operators =
        {
            "+=", "-=", "*=", "/=", "%=", "++", "--", "==", "!=", "<=", ">=", "&&", "||",
            "+", "-", "*", "/", "%", "<", ">", "=", "!", "(", ")", "{", "}", ",", ";"
        };

        public static List<Token> Lex(string text)
        {
            var tokens = new List<Token>();
            int position = 0;
            int line = 1;
            int column = 1;
            // Null text is treated as empty and yields only the EndOfScript token.
            text = text ?? "";

            while (position < text.Length)
            {
                char c = text[position];

                // A newline resets the column, while '\r' and tabs fall to the white-space branch
                // and count as one column each.
                if (c == '\n')
                {
                    position++;
                    line++;
                    column = 1;
                    continue;
                }

                if (char.IsWhiteSpace(c))
                {
                    position++;
                    column++;
                    continue;
                }

                // The comment loop stops before the '\n', so the newline branch still counts the
                // line.
                if (c == '/' && position + 1 < text.Length && text[position + 1] == '/')
                {
                    while (position < text.Length && text[position] != '\n')
                    {
                        position++;
                    }
                    continue;
                }

                int start = position;

                if (char.IsLetter(c) || c == '_')
                {
                    while (position < text.Length && (char.IsLetterOrDigit(text[position]) || text[position] == '_'))
                    {
                        position++;
                    }
                    string word = text.Substring(start, position - start);
                    // Keywords and identifiers share one scan and differ only by membership in
                    // Keywords.
                    TokenKind kind = Keywords.Contains(word) ? TokenKind.Keyword : TokenKind.Identifier;
                    tokens.Add(new Token(kind, word, null, line, column));
                    column += position - start;
                    continue;
                }

                // This accepts ".5" as a number. A lone '.' is not an operator, so it reaches the
                // error below.
                if (char.IsDigit(c) || (c == '.' && position + 1 < text.Length && char.IsDigit(text[position + 1])))
                {
                    tokens.Add(LexNumber(text, ref position, line, column));
                    // LexNumber has moved position past the number, so the difference from start
                    // is its width.
                    column += position - start;
                    continue;
                }

                if (c == '"')
                {
                    tokens.Add(LexString(text, ref position, line, column));
                    column += position - start;
                    continue;
                }

                string op = null;
                foreach (string candidate in Operators)
                {
                    // The first match wins, and longer operators come first. For "a+=1", "+=" is
                    // found before "+".
                    if (string.CompareOrdinal(text, position, candidate, 0, candidate.Length) == 0)
                    {
                        op = candidate;
                        break;
                    }
                }

                if (op == null)
                {
                    // Characters such as '.', '[' or '\'' that start no token end lexing here.
                    throw new ScriptParsingException(line, column, $"Unexpected character '{c}'");
                }

                tokens.Add(new Token(TokenKind.Operator, op, null, line, column));
                position += op.Length;
                column += op.Length;
            }

            // The final token takes the line and column where the text ended.
            tokens.Add(new Token(TokenKind.EndOfScript, "", null, line, column));
            return tokens;
        }

        /// <summary>
        /// Reads digits, an optional fraction and an optional exponent. The token keeps the column
        /// of its first character.
        /// </summary>
        private static Token LexNumber(string text, ref int position, int line, int column)
        {
            int start = position;
            bool isDouble = false;

            while (position < text.Length && char.IsDigit(text[position]))
            {
                position++;
            }

            if (position < text.Length && text[position] == '.')
            {
                // A dot makes the number a double even with no digits after it.
                isDouble = true;
                position++;
                while (position < text.Length && char.IsDigit(text[position]))
                {
                    position++;
                }
            }

            if (position < text.Length && (text[position] == 'e' || text[position] == 'E'))
            {
                int exponent = position + 1;
                if (exponent < text.Length && (text[exponent] == '+' || text[exponent] == '-'))
                {
                    exponent++;
                }
                // The exponent counts only if a digit follows the optional sign. For "2e", the 'e'
                // is left in place and the check below rejects it. "1e5" is a double without a
                // dot.
                if (exponent < text.Length && char.IsDigit(text[exponent]))
                {
                    isDouble = true;
                    position = exponent;
                    while (position < text.Length && char.IsDigit(text[position]))
                    {
                        position++;
                    }
                }
            }

            // Rejects text like "12x" as one bad number, not 12 followed by x. If the number
            // starts at column 5, the error points at column 7.
            if (position < text.Length && (char.IsLetter(text[position]) || text[position] == '_'))
            {
                throw new ScriptParsingException(line, column + position - start, $"Unexpected character '{text[position]}' in a number");
            }

            string number = text.Substring(start, position - start);
            if (isDouble)
            {
                return new Token(TokenKind.DoubleLiteral, number, double.Parse(number, CultureInfo.InvariantCulture), line, column);
            }

            // Only digits reach here, because a sign is lexed as an operator. 2147483648 is too
            // large and throws.
            if (!int.TryParse(number, NumberStyles.None, CultureInfo.InvariantCulture, out int value))
            {
                throw new ScriptParsingException(line, column, $"The number {number} is too large for an int");
            }
            return new Token(TokenKind.IntLiteral, number, value, line, column);
        }

        private static Token LexString(string text, ref int position, int line, int column)
        {
            int start = position;
            var builder = new StringBuilder();
            // Skips the opening quote. The raw text still includes both quotes.
            position++;

            while (true)
            {
                // Strings cannot span lines. The error points at the opening quote's column.
                if (position >= text.Length || text[position] == '\n')
                {
                    throw new ScriptParsingException(line, column, "Unterminated string");
                }

                char c = text[position];
                if (c == '"')
                {
                    position++;
                    break;
                }

                if (c == '\\')
                {
                    // A backslash as the last character of the text leaves the string
                    // unterminated.
                    if (position + 1 >= text.Length)
                    {
                        throw new ScriptParsingException(line, column, "Unterminated string");
                    }
                    char escaped = text[position + 1];
                    switch (escaped)
                    {
                        case 'n':
                            builder.Append('\n');
                            break;
                        case 't':
                            builder.Append('\t');
                            break;
                        case '"':
                        case '\\':
                            builder.Append(escaped);
                            break;
                        default:
                            // Only \n, \t, \" and \\ are allowed. The error column points at the
                            // backslash.
                            throw new ScriptParsingException(line, column + position - start, $"Unknown escape sequence \\{escaped}");
                    }
                    position += 2;
                    continue;
                }

                builder.Append(c);
                position++;
            }

            string raw = text.Substring(start, position - start);
            // The token's text is the source with quotes and escapes, and its value is the decoded
            // string.
            return new Token(TokenKind.StringLiteral, raw, builder.ToString(), line, column);
        }
    }
}
