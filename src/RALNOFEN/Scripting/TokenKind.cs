/*
 * The categories Lex assigns. EndOfScript marks the last token.
 */
namespace RALNOFEN.Scripting
{
    internal enum TokenKind
    {
        Identifier,
        Keyword,
        IntLiteral,
        DoubleLiteral,
        StringLiteral,
        Operator,
        EndOfScript
    }
}
