/*
 * One lexed token: its kind, its exact source text, the parsed value of a literal, and the 1-based
 * line and column of its first character.
 */
namespace RALNOFEN.Scripting
{
    internal class Token
    {
        public readonly TokenKind kind;
        public readonly string text;
        /// <summary>
        /// An int, double or decoded string for literals. Null for every other kind.
        /// </summary>
        public readonly object value;
        public readonly int line;
        public readonly int column;

        public Token(TokenKind kind, string text, object value, int line, int column)
        {
            this.kind = kind;
            this.text = text;
            this.value = value;
            this.line = line;
            this.column = column;
        }

        /// <summary>
        /// Both the kind and the text must match.
        /// </summary>
        public bool Is(TokenKind tokenKind, string tokenText)
        {
            return kind == tokenKind && text == tokenText;
        }

        public override string ToString()
        {
            // The final token has empty text, so it is named in words.
            return kind == TokenKind.EndOfScript ? "end of script" : $"\"{text}\"";
        }
    }
}
