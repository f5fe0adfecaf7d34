/*
 * Supplies the shared state for lemma-based word models: the lemma, glosses, a pronunciation and a
 * transliteration, plus playback of that pronunciation. A derived model calls one of two protected
 * constructors, and a failed playback is exposed through PronunciationErrorMessage until the next
 * successful play clears it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using Sytato.DataTypes;
using Sytato.DataTypes.Bible;
using Sytato.DataTypes.Specific;
using Sytato.DigitalLibrary;
using Sytato.DigitalLibrary.Resources.Pronunciations;
using Sytato.RichText;
using Sytato.Utility;
using Sytato.Utility.Windows;

namespace Sytato.DigitalLibrary.Guides.Sections
{
    [ObjectiveCVisible]
	public abstract class LemmaWordModelBase : DataModel
	{
		/// <summary>
		/// Property name passed to the base when the error message changes, taken from the lambda
		/// so it follows a rename of the property.
		/// </summary>
		public static readonly string PronunciationErrorMessageProperty = ExpressionUtility.GetPropertyName<LemmaWordModelBase, string>(x => x.PronunciationErrorMessage);

		private readonly LemmaReference m_refLemma;

		private readonly string m_strGlosses;

		private readonly Pronunciation m_pronunciation;

		private readonly ReadOnlyCollection<RichTextElement> m_listTransliteration;

		private readonly ResourceManager m_resourceManager;

		private string m_strPronunciationErrorMessage;

		public LemmaReference Lemma
		{
			get
			{
				return this.m_refLemma;
			}
		}

		public string LemmaText
		{
			get
			{
				return this.m_refLemma.Text;
			}
		}

		public string Glosses
		{
			get
			{
				return this.m_strGlosses;
			}
		}

		public ReadOnlyCollection<RichTextElement> Transliteration
		{
			get
			{
				return this.m_listTransliteration;
			}
		}

		public Pronunciation Pronunciation
		{
			get
			{
				return this.m_pronunciation;
			}
		}

		public string PronunciationErrorMessage
		{
			get
			{
				// The base's access check runs before the stored message is returned.
				base.VerifyAccess();
				return this.m_strPronunciationErrorMessage;
			}
			private set
			{
				// The private setter goes through the base's SetPropertyField with the cached
				// name, so only PlayPronunciation changes the message.
				base.SetPropertyField<string>(LemmaWordModelBase.PronunciationErrorMessageProperty, value, ref this.m_strPronunciationErrorMessage);
			}
		}

		/// <summary>
		/// Computes the transliteration from the lemma's text and language, then chains to the
		/// constructor that validates the arguments.
		/// </summary>
		protected LemmaWordModelBase(LemmaReference refLemma, string strGlosses, Pronunciation pronunciation, TransliterationManager transliterationManager, ResourceManager resourceManager) : this(refLemma, strGlosses, pronunciation, transliterationManager.Transliterate(refLemma.Text, refLemma.Language), resourceManager)
		{
		}

		protected LemmaWordModelBase(LemmaReference refLemma, string strGlosses, Pronunciation pronunciation, ReadOnlyCollection<RichTextElement> listTransliteration, ResourceManager resourceManager)
		{
			if (refLemma == null)
			{
				throw new ArgumentNullException("refLemma");
			}
			if (resourceManager == null)
			{
				throw new ArgumentNullException("resourceManager");
			}
			// Glosses and pronunciation may be null; CanPlayPronunciation reports false when
			// pronunciation is.
			if (listTransliteration == null)
			{
				throw new ArgumentNullException("listTransliteration");
			}
			this.m_refLemma = refLemma;
			this.m_strGlosses = strGlosses;
			this.m_listTransliteration = listTransliteration;
			this.m_resourceManager = resourceManager;
			this.m_pronunciation = pronunciation;
		}

		public void PlayPronunciation()
		{
			// Success stores null, clearing any earlier message; failure stores the localized
			// error text.
			this.PronunciationErrorMessage = ((PronunciationUtility.PlayPronunciation(this.Pronunciation, this.m_resourceManager) ? null : OurResources.PronunciationErrorMessage));
		}

		public bool CanPlayPronunciation()
		{
			return this.Pronunciation != null;
		}
	}
}
