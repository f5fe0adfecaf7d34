/*
 * Three-way choice among no full description, plain text and HTML.
 */
namespace AccountServices.Models
{
	public enum FullDescriptionKind
	{
		None,
		PlainText,
		Html
	}
}
