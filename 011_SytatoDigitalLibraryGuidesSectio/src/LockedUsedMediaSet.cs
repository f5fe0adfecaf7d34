/*
 * Wraps a set of used media references so that lookups and additions run under a lock object
 * supplied by the creator. Additions go through a caller-supplied delegate that receives the
 * wrapped set and the new references.
 */
using System;
using System.Collections.Generic;

using Sytato.Utility;
using Sytato.Utility.Threading;

using Sytato.DigitalLibrary.Resources;


namespace Sytato.DigitalLibrary.Guides.Sections
{
	public sealed class LockedUsedMediaSet : IDisposable
	{
		/// <summary>
		/// Supplied by the creator, so other code that locks on the same object is serialized with
		/// these calls.
		/// </summary>
		private readonly object																m_objLock;
		private LockedData<HashSet<MediaReference>>											m_setUsedMedia;
		private Action<LockedData<HashSet<MediaReference>>, IEnumerable<MediaReference>>	m_fnAddUsedMedia;
		
		
		internal LockedUsedMediaSet(
			object objLock,
			LockedData<HashSet<MediaReference>> setUsedMedia,
			Action<LockedData<HashSet<MediaReference>>, IEnumerable<MediaReference>> fnAddUsedMedia)
		{
			m_objLock = objLock;
			m_setUsedMedia = setUsedMedia;
			m_fnAddUsedMedia = fnAddUsedMedia;
		}
	

		public bool Contains(MediaReference reference)
		{
			lock (m_objLock)
			{
				return m_setUsedMedia.Value.Contains(reference);
			}
		}

		public void AddRange(IEnumerable<MediaReference> seqUsedMedia)
		{
			lock (m_objLock)
			{
				// The delegate decides how references enter the set; it runs while the lock is
				// held.
				m_fnAddUsedMedia(m_setUsedMedia, seqUsedMedia);
			}
		}

		public void Dispose()
		{
			DisposableUtility.Dispose(ref m_setUsedMedia);
			m_fnAddUsedMedia = null;
		}
	}
}
