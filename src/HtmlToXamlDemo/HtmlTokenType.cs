namespace HtmlToXamlDemo
{
  /// <summary>
  /// HTML token types.
  /// </summary>
  internal enum HtmlTokenType
  {
    /// <summary>
    /// Underlying values follow declaration order, with OpeningTagStart as 0 and Eof as 9.
    /// </summary>
    OpeningTagStart,
    ClosingTagStart,
    TagEnd,
    EmptyTagEnd,
    EqualSign,
    Name,
    Atom,
    Text,
    Comment,
    Eof
  }
}
