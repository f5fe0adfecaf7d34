// Stand-in for the maker's globalization library: a culture named by a language, with its formatting and sorting.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Sytato.Utility;

namespace Sytato.Globalization
{
	/// <summary>
	/// A culture: the language of the user interface and of formatting.
	/// </summary>
	public sealed class Culture
	{
		/// <summary>
		/// The invariant culture.
		/// </summary>
		public static Culture Invariant { get; } = new Culture(new LanguageName(""), CultureInfo.InvariantCulture);

		/// <summary>
		/// The culture of the current user interface; the current thread's culture until set.
		/// </summary>
		public static Culture Current
		{
			get => s_current ?? Create(new LanguageName(CultureInfo.CurrentUICulture.Name));
			set => s_current = value;
		}

		/// <summary>
		/// Creates the culture of the language.
		/// </summary>
		public static Culture Create(LanguageName languageName)
		{
			CultureInfo cultureInfo;
			try
			{
				cultureInfo = CultureInfo.GetCultureInfo(languageName.ToString());
			}
			catch (CultureNotFoundException)
			{
				cultureInfo = CultureInfo.InvariantCulture;
			}
			return new Culture(languageName, cultureInfo);
		}

		private Culture(LanguageName languageName, CultureInfo cultureInfo)
		{
			LanguageName = languageName;
			ResourceCultureInfo = cultureInfo;
			FormatCultureInfo = cultureInfo;
		}

		public LanguageName LanguageName { get; }

		/// <summary>
		/// The culture that resources (strings) are looked up in.
		/// </summary>
		public CultureInfo ResourceCultureInfo { get; }

		/// <summary>
		/// The culture that numbers and dates are formatted in.
		/// </summary>
		public CultureInfo FormatCultureInfo { get; }

		/// <summary>
		/// Compares strings in this culture.
		/// </summary>
		public System.StringComparer StringComparer => System.StringComparer.Create(FormatCultureInfo, false);

		/// <summary>
		/// Compares strings in this culture, ignoring case.
		/// </summary>
		public System.StringComparer StringComparerIgnoreCase => System.StringComparer.Create(FormatCultureInfo, true);

		/// <summary>
		/// Formats in this culture.
		/// </summary>
		public string Format(string format, params object[] args)
		{
			return string.Format(FormatCultureInfo, format, args);
		}

		/// <summary>
		/// Makes this the culture of the current thread.
		/// </summary>
		public void ApplyToCurrentThread()
		{
			Thread.CurrentThread.CurrentUICulture = ResourceCultureInfo;
			Thread.CurrentThread.CurrentCulture = FormatCultureInfo;
		}

		public override string ToString()
		{
			return LanguageName.ToString();
		}

		static Culture s_current;
	}
}
