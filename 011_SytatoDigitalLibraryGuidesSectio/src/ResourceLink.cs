/*
 * Describes a link into a resource: a title, description, resource id, a target position, an
 * article position, and an optional milestone range. One family of factories works from a resource
 * position. It takes the description from the position's display article title and the article
 * position from the resource's first display article, and leaves the range null. The other family
 * works from a milestone range, using the range's first milestone for both positions and for the
 * resource id. Every overload ends in a validating factory that calls the private constructor.
 * Only IsSelected and IsStarred can change afterwards, through access-checked setters that go
 * through SetPropertyField.
 */
namespace Sytato.DigitalLibrary.Guides.Sections
{
    using System;
    using System.Linq.Expressions;
    using Sytato.DigitalLibrary.Utility;
    using Sytato.Utility;
    using Sytato.Utility.Windows;

    [ObjectiveCVisible]
    public sealed class ResourceLink : Sytato.Utility.Windows.DataModel
    {
        /// <summary>
        /// The names are taken from the property lambdas, so the strings handed to SetPropertyField
        /// stay in step with the property names.
        /// </summary>
        public static readonly string IsSelectedProperty =
            ExpressionUtility.GetPropertyName<ResourceLink, bool>(x => x.IsSelected);

        public static readonly string IsStarredProperty =
            ExpressionUtility.GetPropertyName<ResourceLink, bool>(x => x.IsStarred);

        /// <summary>
        /// Null for links built from a position; only the range factories set it.
        /// </summary>
        private readonly ResourceMilestoneRange m_range;
        private readonly string                 m_strResourceTitle;
        private readonly string                 m_strDescription;
        private readonly string                 m_resourceId;
        private readonly ResourcePosition       m_resourcePosition;
        private readonly ResourcePosition       m_articlePosition;
        /// <summary>
        /// No factory or constructor sets this, so every link starts unselected.
        /// </summary>
        private bool                            m_bIsSelected;
        private bool m_bIsStarred;

        public static ResourceLink Create(
            string strResourceTitle, 
            string strResourceId, 
            ResourcePosition position)
        {
            return Create(strResourceTitle, strResourceId, position, false);
        }

        public static ResourceLink Create(
            string strResourceTitle, 
            string strResourceId, 
            ResourcePosition position,
            bool bIsStarred)
        {
            // An empty title passes here, unlike the range factory, which rejects it.
            if (strResourceTitle == null) {
                throw new ArgumentNullException("strResourceTitle");
            }
            
            // An empty id is also reported as ArgumentNullException, not ArgumentException.
            if (String.IsNullOrEmpty(strResourceId)) {
                throw new ArgumentNullException("strResourceId");
            }

            if (position == null) {
                throw new ArgumentNullException("position");
            }

            // The article position is the resource's first display article, not the article
            // holding position. The given position itself becomes ResourcePosition.
            var articlePosition = position.Resource.FirstDisplayArticle.Position;
            var strDescription  = position.DisplayArticle.Title;
            // Range is null here, so links from this factory carry no milestone range.
            return new ResourceLink(strResourceTitle, 
                				    strDescription, 
                				    strResourceId, 
                				    position, 
                				    articlePosition, 
                				    null,
                                    bIsStarred);
        }

        public static ResourceLink Create(ResourceMilestoneRange range, string strTitle)
        {
            // Overloads without a description pass "", which satisfies the null check in the full
            // factory.
            return Create(range, strTitle, "", false);
        }

        public static ResourceLink Create(ResourceMilestoneRange range, string strTitle, bool bIsStarred)
        {
            return Create(range, strTitle, "", bIsStarred);
        }

        public static ResourceLink Create(ResourceMilestoneRange range, string strTitle, string strDescription)
        {
            return Create(range, strTitle, strDescription, false);
        }

        public static ResourceLink Create(ResourceMilestoneRange range, string strTitle, string strDescription, bool bIsStarred)
        {
            // The null checks run before the empty-title check. So a null title throws
            // ArgumentNullException, while "" throws ArgumentException.
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }

            if (strTitle == null)
            {
                throw new ArgumentNullException("strTitle");
            }

            if (strDescription == null)
            {
                throw new ArgumentNullException("strDescription");
            }

            if (strTitle.Length == 0)
            {
                throw new ArgumentException("value cannot be empty.", "strTitle");
            }

            // ResourcePosition and ArticlePosition both get the range's first position. The
            // resource id comes from that milestone's resource rather than from an argument.
            var articlePosition = range.First.Position;
            return new ResourceLink(strTitle, strDescription, range.First.Resource.ResourceId, articlePosition, articlePosition, range, bIsStarred);
        }

        /// <summary>
        /// Private, so links can only come from the factories, and their argument checks always
        /// apply.
        /// </summary>
        private ResourceLink(
            string              strTitle, 
            string              strDescription, 
            string              resourceId, 
            ResourcePosition    resourcePosition,
            ResourcePosition    articlePosition,
            ResourceMilestoneRange range,
            bool bIsStarred)
        {
            m_strResourceTitle        = strTitle;
            m_strDescription          = strDescription;
            m_resourceId              = resourceId;
            m_resourcePosition        = resourcePosition;
            m_articlePosition         = articlePosition;
            m_range                   = range;
            m_bIsStarred              = bIsStarred;
        }

        public string ResourceTitle
        {
            get
            {
                return m_strResourceTitle;
            }
        }

        public string  Description
        {
            get
            {
                return m_strDescription;
            }
        }

        public ResourceMilestoneRange Range
        {
            get
            {
                return m_range;
            }
        }

        public string ResourceId
        {
            get {
                return m_resourceId;
            }
        }

        public ResourcePosition ResourcePosition
        {
            get {
                return m_resourcePosition;
            }
        }

        public ResourcePosition ArticlePosition
        {
            get
            {
                return m_articlePosition;
            }
        }

        /// <summary>
        /// The getter skips VerifyAccess; only the setter checks access.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return m_bIsSelected;
            }

            set
            {
                VerifyAccess();
                // Goes through SetPropertyField with IsSelectedProperty, so listeners see the
                // change under that property name.
                SetPropertyField(IsSelectedProperty, value, ref m_bIsSelected);
            }
        }

        public bool IsStarred
        {
            get
            {
                return m_bIsStarred;
            }

            set
            {
                this.VerifyAccess();
                // Uses the same access check and notification path as IsSelected, but this flag
                // can also be preset through the factories.
                SetPropertyField(IsStarredProperty, value, ref m_bIsStarred);
            }
        }
    }
}
