/*
 * Pairs a title with a System.Uri rather than a raw string.
 */
using System;

namespace AccountServices.Models.Metadata
{
	public sealed class WebLinkDto
	{
		public string Title
		{
			get;
			set;
		}

		public Uri Uri
		{
			get;
			set;
		}
	}
}
