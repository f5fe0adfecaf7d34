// Stand-in for the desktop program that hosts the guide sections (Sytato.DigitalLibrary.Guides.GuideSection): the base
// of every section, with the members the sections override and the ones they call. Plain: it runs a section's work,
// keeps its state flags and hands its save and export calls on; it adds no logic of its own.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using System.Xml;
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.DigitalLibrary.Utility;
using Sytato.RichText;
using Sytato.Utility;
using Sytato.Utility.Threading;
using Sytato.Utility.Windows;
using Sytato.Utility.Windows.Threading;

namespace Sytato.DigitalLibrary.Guides
{
	/// <summary>
	/// One box of a guide. The host registers a prototype of each section, copies it into a guide, gives the copy its
	/// parent and key, runs its work, saves and restores it as XML and exports it to rich text.
	/// </summary>
	public abstract class GuideSection : NotifyPropertyChangedThreadAffinedBase
	{
		protected GuideSection()
		{
			Dispatcher = Dispatcher.CurrentDispatcher;
			RefreshBehavior = new Behavior(() =>
			{
				Clear();
				StartWork(Parent.WorkGroup);
			});
			CancelBehavior = new Behavior(() => m_workToken?.Cancel());
		}

		/// <summary>
		/// The name under which the section is registered and saved.
		/// </summary>
		public abstract string Name { get; }

		/// <summary>
		/// The title shown above the section.
		/// </summary>
		public abstract string Title { get; }

		/// <summary>
		/// The title the section is sorted by.
		/// </summary>
		public abstract string SortTitle { get; }

		/// <summary>
		/// The description shown in the list of sections.
		/// </summary>
		public abstract string Description { get; }

		/// <summary>
		/// The kind of guide the section belongs to.
		/// </summary>
		public abstract GuideKeyKind Kind { get; }

		/// <summary>
		/// The version of the section's saved form.
		/// </summary>
		public abstract int Version { get; }

		/// <summary>
		/// The name the section's settings are saved under; by default its name.
		/// </summary>
		public virtual string SettingsName => Name;

		/// <summary>
		/// The name of the section in a guide template; by default its name.
		/// </summary>
		public virtual string TemplateName => Name;

		/// <summary>
		/// True if the section has settings to show.
		/// </summary>
		public virtual bool HasSettings => false;

		/// <summary>
		/// True if a template may hold the section more than once.
		/// </summary>
		public virtual bool SupportsManyPerTemplate => false;

		/// <summary>
		/// True if the section can be refreshed.
		/// </summary>
		public virtual bool SupportsRefresh => false;

		/// <summary>
		/// True if the section takes notes.
		/// </summary>
		public virtual bool AcceptsNotes => false;

		/// <summary>
		/// The guide the section is in, or null.
		/// </summary>
		public GuideDocument Parent { get; private set; }

		/// <summary>
		/// The key of the guide the section is in, or null.
		/// </summary>
		public GuideKey Key { get; private set; }

		/// <summary>
		/// The dispatcher of the thread that created the section.
		/// </summary>
		public Dispatcher Dispatcher { get; }

		/// <summary>
		/// The user's notes on the section, or null.
		/// </summary>
		public IEnumerable<RichTextElement> Notes { get; set; }

		/// <summary>
		/// Restarts the section's work.
		/// </summary>
		public IBehavior RefreshBehavior { get; }

		/// <summary>
		/// Cancels the section's work.
		/// </summary>
		public IBehavior CancelBehavior { get; }

		/// <summary>
		/// The line shown under the title.
		/// </summary>
		public string Subtitle
		{
			get { return m_subtitle; }
			set { SetPropertyField(nameof(Subtitle), value, ref m_subtitle); }
		}

		/// <summary>
		/// True if the section has found something.
		/// </summary>
		public bool HasContent
		{
			get { return m_hasContent; }
			set { SetPropertyField(nameof(HasContent), value, ref m_hasContent); }
		}

		/// <summary>
		/// True if the section can find more.
		/// </summary>
		public bool CanContinue
		{
			get { return m_canContinue; }
			set { SetPropertyField(nameof(CanContinue), value, ref m_canContinue); }
		}

		/// <summary>
		/// True if the section's work can be run again.
		/// </summary>
		public bool CanRestart
		{
			get { return m_canRestart; }
			set { SetPropertyField(nameof(CanRestart), value, ref m_canRestart); }
		}

		/// <summary>
		/// True if the section has changed since it was saved.
		/// </summary>
		public bool NeedsSaving
		{
			get { return m_needsSaving; }
			set { SetPropertyField(nameof(NeedsSaving), value, ref m_needsSaving); }
		}

		/// <summary>
		/// True while the section's settings are shown. Opening and closing them calls OnSettingsOpen and
		/// OnSettingsClose.
		/// </summary>
		public bool SettingsOpen
		{
			get { return m_settingsOpen; }
			set
			{
				if (SetPropertyField(nameof(SettingsOpen), value, ref m_settingsOpen))
				{
					if (value)
						OnSettingsOpen();
					else
						OnSettingsClose();
				}
			}
		}

		/// <summary>
		/// True while a piece of the section's work runs.
		/// </summary>
		public bool IsWorking => m_workingCount != 0;

		/// <summary>
		/// True once a piece of the section's work has finished.
		/// </summary>
		public bool IsWorkCompleted { get; private set; }

		/// <summary>
		/// True if the section can be shown for the key.
		/// </summary>
		public bool SupportsKey(GuideKey key)
		{
			if (key == null || key.Kind != Kind)
				return false;
			if (key is WordGuideKey wordKey)
				return OnSupportsKey(wordKey);
			if (key is BibleReferenceGuideKey referenceKey)
				return OnSupportsKey(referenceKey);
			return true;
		}

		/// <summary>
		/// Makes a copy of the section for a guide.
		/// </summary>
		public GuideSection Copy(GuideSectionXmlOptions options)
		{
			return OnCopy();
		}

		/// <summary>
		/// Puts a new section into a guide: sets its parent and key and lets it initialize from the key.
		/// </summary>
		public void AddTo(GuideDocument parent)
		{
			Parent = parent;
			Key = parent.Key;
			OnAddedCore();
			InitializeFromKey(Key);
		}

		/// <summary>
		/// Puts a saved section back into its guide: sets its parent and key and restores it from the element that
		/// Save wrote (the reader is on it, or before it).
		/// </summary>
		public void AddTo(GuideDocument parent, XmlReader saved)
		{
			Parent = parent;
			Key = parent.Key;
			OnAddedCore();
			Load(saved);
		}

		/// <summary>
		/// Takes the section out of its guide.
		/// </summary>
		public void Remove()
		{
			OnRemovedCore();
			Parent = null;
		}

		/// <summary>
		/// Starts the section's work in the group (the refresh behavior clears the section first).
		/// </summary>
		public void StartWork(AsyncWorkGroup workGroup)
		{
			DispatcherAsyncWorker.Start(workGroup, OnStartWork(), ref m_workToken);
		}

		/// <summary>
		/// Starts the section's work again to find more, keeping what it has found.
		/// </summary>
		public void StartContinuationWork(AsyncWorkGroup workGroup)
		{
			StartWork(workGroup);
		}

		/// <summary>
		/// Marks the section as working until the returned state is disposed.
		/// </summary>
		public GuideSectionWorkState StartWorking()
		{
			VerifyAccess();
			m_workingCount++;
			if (m_workingCount == 1)
				RaisePropertyChanged(nameof(IsWorking));
			return new GuideSectionWorkState(() =>
			{
				m_workingCount--;
				IsWorkCompleted = true;
				if (m_workingCount == 0)
					RaisePropertyChanged(nameof(IsWorking), nameof(IsWorkCompleted));
			});
		}

		/// <summary>
		/// Writes the section as one element named Section, with its name, the options and what OnSave writes.
		/// </summary>
		public void Save(XmlWriter writer, GuideSectionXmlOptions options)
		{
			writer.WriteStartElement("Section");
			writer.WriteAttributeString("Name", Name);
			writer.WriteAttributeString("Version", Version.ToString(System.Globalization.CultureInfo.InvariantCulture));
			OnSave(writer, options);
			writer.WriteEndElement();
		}

		/// <summary>
		/// Restores the section from the element that Save wrote (the reader is on it, or before it): the section
		/// reads that element alone.
		/// </summary>
		private void Load(XmlReader reader)
		{
			reader.MoveToContent();
			using (XmlReader readerSection = reader.ReadSubtree())
				InitializeFromXml(readerSection);
		}

		/// <summary>
		/// Exports what the section shows to rich text for a page of the given size.
		/// </summary>
		public IEnumerable<RichTextElement> ExportToRichText(Size pageSize)
		{
			return ExportToRichTextCore(pageSize);
		}

		/// <summary>
		/// The commerce id of what the section advertises, or null.
		/// </summary>
		public string CommerceId => GetCommerceId();

		/// <summary>
		/// Finds more results.
		/// </summary>
		public void ContinueWork()
		{
			FindMore();
		}

		/// <summary>
		/// True if the section needs no more than the resources it finds.
		/// </summary>
		public virtual bool HasRequiredResources(ResourceManager resourceManager, LibraryCatalog libraryCatalog, ResourceLists resourceLists, HashSet<string> availableResourceTypes, IWorkState workState)
		{
			return true;
		}

		protected abstract GuideSection OnCopy();

		protected abstract IEnumerable<AsyncAction> OnStartWork();

		protected virtual IEnumerable<RichTextElement> ExportToRichTextCore(Size pageSize)
		{
			return new RichTextElement[0];
		}

		protected virtual void Clear()
		{
		}

		protected virtual void FindMore()
		{
		}

		protected virtual string GetCommerceId()
		{
			return null;
		}

		protected virtual void InitializeFromKey(GuideKey key)
		{
		}

		protected virtual void InitializeFromXml(XmlReader reader)
		{
		}

		protected virtual void OnSave(XmlWriter writer, GuideSectionXmlOptions options)
		{
		}

		protected virtual void OnAddedCore()
		{
		}

		protected virtual void OnRemovedCore()
		{
		}

		protected virtual void OnSettingsOpen()
		{
		}

		protected virtual void OnSettingsClose()
		{
		}

		protected virtual bool OnSupportsKey(WordGuideKey key)
		{
			return true;
		}

		protected virtual bool OnSupportsKey(BibleReferenceGuideKey key)
		{
			return true;
		}

		string m_subtitle;
		bool m_hasContent;
		bool m_canContinue;
		bool m_canRestart;
		bool m_needsSaving;
		bool m_settingsOpen;
		int m_workingCount;
		AsyncWorkToken m_workToken;
	}

	/// <summary>
	/// The state of a piece of a section's work: disposing it marks the piece done. The sections hold it as a work
	/// state or as a scope.
	/// </summary>
	public sealed class GuideSectionWorkState : WorkState
	{
		internal GuideSectionWorkState(Action onDispose)
		{
			m_onDispose = onDispose;
		}

		/// <summary>
		/// Marks the piece of work done.
		/// </summary>
		public override void Dispose()
		{
			System.Threading.Interlocked.Exchange(ref m_onDispose, null)?.Invoke();
		}

		public static implicit operator Scope(GuideSectionWorkState state)
		{
			return Scope.Create(state.Dispose);
		}

		Action m_onDispose;
	}
}
