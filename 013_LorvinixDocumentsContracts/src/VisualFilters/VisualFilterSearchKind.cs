/*
 * Three kinds of visual filter search; Basic, at 0, is the enum's default value.
 */
namespace Lorvinix.Documents.Contracts.VisualFilters
{
    public enum VisualFilterSearchKind
    {
        Basic,
        Bible,
        Morph,
    }
}
