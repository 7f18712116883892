namespace MimeVik.Core.Syntax;

/// <summary>
/// The output palette.
/// </summary>
public enum TokenKind
{
    /// <summary>
    /// Plain is zero, so a default TokenKind is unstyled text.
    /// </summary>
    Plain,
    Keyword,
    Type,
    String,
    Comment,
    Number,
    Tag,
    Attribute,
}

/// <summary>Which syntax the tokenizer uses.</summary>
public enum LanguageFamily
{
    /// <summary>Fallback: no rules recognized this extension.</summary>
    None,

    /// <summary>C-family / JS / Rust / Dart / Swift / Kotlin / Go / Java / C# /
    /// Objective-C / C / C++ — anything with the same <c>//</c> <c>/* */</c> comments and
    /// <c>"</c> + <c>'</c> strings, regardless of the extra keywords/types that differ.</summary>
    CLike,

    Markup,
    Hash,
    Sql,

    Json,
    Css,
}

/// <summary>Which side of a diff a highlighted run is emphasised for.</summary>
public enum Emphasis
{
    /// <summary>
    /// None is zero, so a default Emphasis marks neither side of the diff.
    /// </summary>
    None,
    Added,
    Removed,
}
