/*
 * Kinds of row in a text alignment cell; members take implicit values 0 through 10 in declaration
 * order, so reordering them changes their numbers.
 */
namespace Lorvinix.Documents.Contracts.Resources
{
    public enum TextAlignmentCellRowKind
    {
        Surface,
        Manuscript,
        ManuscriptTransliterated,
        Lemma,
        LemmaTransliterated,
        Root,
        RootTransliterated,
        Morphology,
        Strongs,
        LouwNida,
        Sense,
    }
}
