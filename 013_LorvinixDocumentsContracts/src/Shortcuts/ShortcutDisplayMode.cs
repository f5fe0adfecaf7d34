/*
 * Three ways a shortcut can be shown; IconOnly, at 0, is the enum's default value.
 */
namespace Lorvinix.Documents.Contracts.Shortcuts
{
    public enum ShortcutDisplayMode
    {
        IconOnly,
        IconAndLabel,
        LabelOnly,
    }
}
