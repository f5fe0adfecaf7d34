/*
 * Builds a word-study section from the lexicon articles linked to the key's lemma. DoWork asks the
 * key-link manager for the lemma's destinations on the thread pool, pairing each with its catalog
 * title. It reads the rich text of the first destination only. On the sync context it then
 * publishes the link collection, that text, a subtitle naming the first destination's resource,
 * and HasContent. ExportToRichTextCore writes the text and then one linked paragraph for each
 * later destination.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.DigitalLibrary.RichText;
using Sytato.DigitalLibrary.Utility;
using Sytato.RichText;
using Sytato.Utility;
using Sytato.Utility.Threading;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	/// <summary>
	/// A word-study section: the lexicon articles on the original-language lemma of the word. The articles are the
	/// key-link destinations of the lemma (the user's lexicons first); the first is shown, the others are linked.
	/// </summary>
	[ObjectiveCVisible]
	public sealed class OriginalLanguageDefinitionSection : GuideSection
	{
		/// <summary>
		/// Names passed to SetPropertyField when ResourceLinkCollection or RichTextContent changes.
		/// </summary>
		public static readonly string ResourceLinkCollectionProperty = ExpressionUtility.GetPropertyName((OriginalLanguageDefinitionSection s) => s.ResourceLinkCollection);
		public static readonly string RichTextContentProperty = ExpressionUtility.GetPropertyName((OriginalLanguageDefinitionSection s) => s.RichTextContent);

		private readonly GuideServices m_guideServices;

		private ResourceLinkCollection m_resourceLinkCollection;
		private ReadOnlyCollection<RichTextElement> m_collRichTextContent;

		public OriginalLanguageDefinitionSection(GuideServices guideServices)
		{
			// DoWork takes both the key-link manager and the catalog from guideServices, so it
			// cannot be null.
			if (guideServices == null)
				throw new ArgumentNullException("guideServices");

			m_guideServices = guideServices;
		}

		public override string Name { get { return "OriginalLanguageDefinition"; } }

		public override string Title { get { return OurResources.GuidePanelOriginalLanguageDefinitionSectionTitle; } }

		public override string Description { get { return OurResources.GuidePanelOriginalLanguageDefinitionSectionDescription; } }

		public override string SortTitle { get { return OurResources.GuidePanelOriginalLanguageDefinitionSectionTitle; } }

		public override GuideKeyKind Kind { get { return GuideKeyKind.Word; } }

		public override int Version { get { return 1; } }

		/// <summary>
		/// The lexicon articles on the lemma, the one shown first.
		/// </summary>
		public ResourceLinkCollection ResourceLinkCollection
		{
			get { return m_resourceLinkCollection; }
			private set { SetPropertyField(ResourceLinkCollectionProperty, value, ref m_resourceLinkCollection); }
		}

		/// <summary>
		/// The text of the first article.
		/// </summary>
		public ReadOnlyCollection<RichTextElement> RichTextContent
		{
			get { return m_collRichTextContent; }
			private set { SetPropertyField(RichTextContentProperty, value, ref m_collRichTextContent); }
		}

		protected override bool OnSupportsKey(WordGuideKey key)
		{
			// Keys without a lemma are refused, since DoWork reads key.Lemma.Text and
			// key.Lemma.Language directly.
			return key.Lemma != null;
		}

		protected override GuideSection OnCopy()
		{
			// The copy shares the services and starts with no links, text or subtitle.
			return new OriginalLanguageDefinitionSection(m_guideServices);
		}

		protected override void Clear()
		{
			ResourceLinkCollection = null;
			RichTextContent = null;
			// Subtitle is cleared along with the links, because DoWork derives it from the first
			// link's title.
			Subtitle = null;
		}

		protected override IEnumerable<AsyncAction> OnStartWork()
		{
			return DoWork(this);
		}

		protected override IEnumerable<RichTextElement> ExportToRichTextCore(Size pageSize)
		{
			var listElements = new List<RichTextElement>(GuideSectionExportUtility.CreateSectionHeading(Title, Subtitle));
			if (RichTextContent != null)
			{
				using (listElements.AddScopedElement(new RichTextParagraph()))
					listElements.AddRange(RichTextContent);
			}
			if (ResourceLinkCollection != null)
			{
				// Skip(1) leaves out the first link, whose article text was already written above
				// from RichTextContent.
				foreach (ResourceLink link in ResourceLinkCollection.Items.Skip(1))
				{
					using (listElements.AddScopedElement(new RichTextParagraph()))
					using (listElements.AddScopedElement(new RichTextResourceLink { ResourceId = link.ResourceId, Position = link.ArticlePosition.SaveToString() }))
						listElements.Add(new RichTextRun { Text = link.ResourceTitle });
				}
			}
			listElements.AddRange(GuideSectionExportUtility.CreateNotesSection(Notes));
			return listElements;
		}

		private static IEnumerable<AsyncAction> DoWork(OriginalLanguageDefinitionSection section)
		{
			using (section.StartWorking())
			{
				WordGuideKey key = (WordGuideKey)section.Key;
				KeyLinkManager keyLinkManager = section.m_guideServices.KeyLinkManager;
				LibraryCatalog libraryCatalog = section.m_guideServices.LibraryCatalog;

				yield return AsyncActions.SwitchToThreadPool;

				// The query is the lemma's text and language. Each destination range is paired
				// with its resource's catalog info, which may be absent.
				var listDestinations = keyLinkManager.GetKeyLinkDestinations(AsyncWorkItem.Current, new KeyLinkQuery(key.Lemma.Text, key.Lemma.Language))
					.Select(range => new { Range = range, Info = libraryCatalog.GetResourceInfo(range.Resource.ResourceId, ResourceFieldSet.Title) })
					.ToList();

				yield return AsyncActions.AllowCancel;

				// Only the first destination's article text is read; with no destinations the
				// content stays null and the export writes nothing for it.
				ReadOnlyCollection<RichTextElement> collContent = listDestinations.Count == 0 ? null : listDestinations[0].Range.TextRange.GetRichTextContent(AsyncWorkItem.Current);

				yield return AsyncActions.SwitchToSyncContext;

				// A destination whose resource has no catalog info is labeled with its resource id
				// instead of a title.
				section.ResourceLinkCollection = new ResourceLinkCollection(listDestinations.Select(x => ResourceLink.Create(x.Range, x.Info.HasValue ? x.Info.Value.Title : x.Range.Resource.ResourceId)));
				section.RichTextContent = collContent;
				// Example: destinations in two lexicons give a subtitle naming the first, whose
				// text is shown, while the second appears only as a link. With no destinations the
				// subtitle is null and HasContent is false.
				section.Subtitle = listDestinations.Count == 0 ? null : section.ResourceLinkCollection.Items[0].ResourceTitle;
				section.HasContent = listDestinations.Count != 0;
			}
		}
	}
}
