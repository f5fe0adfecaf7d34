/*
 * Describes a resource that can be chosen for word-by-word display, with an id, a full name, a
 * short name and a kind. It is either a standard resource or a reverse interlinear resource linked
 * to a second resource id. The two public constructors differ only in argument count, and each
 * fixes the kind. Both funnel into one private constructor that stores every field, and nothing
 * changes the fields afterward.
 */
using System;

using Sytato.Utility;
using Sytato.Utility.Windows;
using Sytato.DataTypes.Specific;
using Sytato.Utility.Parameters;
using Sytato.Utility.Analytics;
using Sytato.DigitalLibrary.Resources.ReverseInterlinear;
using Sytato.DigitalLibrary.Resources;
using Sytato.DigitalLibrary.Documents;
using System.Windows.Controls;
using System.Windows;
using Sytato.RichText;
using Sytato.Utility.Interop.Windows;
using Sytato.DigitalLibrary.Utility;
using Sytato.DigitalLibrary.ViewModels;
using Sytato.DataTypes;
using Sytato.DigitalLibrary.Guides.Sections;
using Sytato.DigitalLibrary.Controls;
using Sytato.DigitalLibrary.Resources.FrameAuthoring;

namespace Sytato.DigitalLibrary.Guides.Sections
{
    [ObjectiveCVisible]
    public sealed class WordByWordResource : NotifyPropertyChangedImmutableBase
    {
        private readonly string                     m_resourceId;
        private readonly string                     m_strName;                  //  Full name of the resource (for binding)
        private readonly string                     m_strAbbreviatedName;       //  Abbreviated name of the resource (for binding)
        private readonly string                     m_strAssociatedResourceId;  //  Resource id of the reverse interlinear, if we have an visualization resource id
        private readonly WordByWordResourceType     m_type;
        /// <summary>
        /// Standard resource: the associated id is always null and the kind is StandardResource.
        /// </summary>
        public WordByWordResource(
            string      resourceId,
            string      strName,
            string      strAbbreviatedName
            )
            : this(
                resourceId,
                strName,
                strAbbreviatedName,
                null,
                WordByWordResourceType.StandardResource
                )
        {
        }

        /// <summary>
        /// Picking this overload always sets the kind to ReverseInterlinearResource. That holds
        /// even when the associated id passed is null, so callers should test Type rather than
        /// whether AssociatedResourceId is null.
        /// </summary>
        public WordByWordResource(
            string      resourceId,
            string      strName,
            string      strAbbreviatedName,
            string      strAssociatedResourceId
            )
            : this(
                resourceId,
                strName,
                strAbbreviatedName,
                strAssociatedResourceId,
                WordByWordResourceType.ReverseInterlinearResource
                )
        {
        }

        /// <summary>
        /// Being private, this is only reachable through the two public overloads, so a caller
        /// cannot pair an associated id with the standard kind.
        /// </summary>
        private WordByWordResource(
            string                  resourceId,
            string                  strName,
            string                  strAbbreviatedName,
            string                  strAssociatedResourceId,
            WordByWordResourceType  type
            )
        {
            this.m_resourceId = resourceId;
            this.m_strName = strName;
            this.m_strAbbreviatedName = strAbbreviatedName;
            this.m_strAssociatedResourceId = strAssociatedResourceId;
            this.m_type = type;
        }

        public string                       ResourceId              { get { return this.m_resourceId; } }
        public string                       Name                    { get { return this.m_strName; } }
        public string                       AbbreviatedName         { get { return this.m_strAbbreviatedName; } }
        public string                       AssociatedResourceId    { get { return this.m_strAssociatedResourceId; } }
        /// <summary>
        /// Set only by the constructor chosen, never from the arguments directly.
        /// </summary>
        public WordByWordResourceType       Type                    { get { return this.m_type; } }
    }
}
