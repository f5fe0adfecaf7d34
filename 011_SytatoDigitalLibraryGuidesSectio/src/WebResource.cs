using System;
using System.Diagnostics.CodeAnalysis;
using Sytato.Utility;

using LocalResources = Sytato.DigitalLibrary.Guides.Sections.Properties.Resources;

namespace Sytato.DigitalLibrary.Guides.Sections
{
    /// <summary>
    /// Wraps up the information necessary to build a section of type WebResourceSection
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes")]
    [ObjectiveCVisible(WrapperName="WebResourceModel")]
    public sealed class WebResource
    {
        /// <summary>
        /// All fields are readonly and set once in the constructor, so an instance never changes
        /// after it is built.
        /// </summary>
        private readonly WebResourceQueryType m_queryType;        
        private readonly string m_strName;
        private readonly string m_strTitle;
        private readonly string m_strDescription;
        private readonly string m_strUrlTemplate;
        private readonly Uri m_uriXslt;
        /// <summary>
        /// The credentials are held as plain strings and handed unchanged to WebResourceSection by
        /// SectionsUtility.CreateWebSections.
        /// </summary>
        private readonly string m_strUserName;
        private readonly string m_strPassword;

        /// <summary>
        /// Creates an instance of the WebResource class
        /// </summary>
        /// <param name="queryType">Query type</param>
        /// <param name="strName">Name</param>
        /// <param name="strTitle">Title</param>
        /// <param name="strDescription">Description</param>
        /// <param name="strUrlTemplate">Url template</param>
        /// <param name="uriXslt">Xslt uri</param>
        /// <param name="strUserName">User name</param>
        /// <param name="strPassword">Password</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="strName"/>, <paramref name="strTitle"/>,
        /// <paramref name="strDescription"/>, <paramref name="strUrlTemplate"/>,
        /// or <paramref name="uriXslt"/> is null</exception>
        public WebResource(
            WebResourceQueryType queryType,
            string strName,
            string strTitle,
            string strDescription,
            string strUrlTemplate,
            Uri uriXslt,
            string strUserName,
            string strPassword)
        {
            // Only name, title, description, URL template and XSLT URI are required; the user name
            // and password may be null and are passed on unchecked.
            if (strName == null) throw new ArgumentNullException("strName");
            if (strTitle == null) throw new ArgumentNullException("strTitle");
            if (strDescription == null) throw new ArgumentNullException("strDescription");
            if (strUrlTemplate == null) throw new ArgumentNullException("strUrlTemplate");
            if (uriXslt == null) throw new ArgumentNullException("uriXslt");

            // The query type is not validated here; SectionsUtility.CreateWebSections builds
            // sections only for BibleReference resources and skips every other type.
            m_queryType = queryType;            
            m_strName = strName;
            m_strTitle = strTitle;
            m_strDescription = strDescription;
            m_strUrlTemplate = strUrlTemplate;
            m_uriXslt = uriXslt;
            m_strUserName = strUserName;
            m_strPassword = strPassword;
        }

        /// <summary>
        /// Returns the query type
        /// </summary>
        public WebResourceQueryType QueryType { get { return m_queryType; } }

        /// <summary>
        /// Gets the name for this web resource
        /// </summary>
        public string Name { get { return m_strName; } }

        /// <summary>
        /// Gets the title that will be displayed for this web source on the UI
        /// </summary>
        public string Title { get { return m_strTitle; } }

        /// <summary>
        /// Gets the description of this web resource
        /// </summary>
        public string Description { get { return m_strDescription; } }

        /// <summary>
        /// Gets the url template used to request data from the web site
        /// </summary>
        public string UrlTemplate { get { return m_strUrlTemplate; } }

        /// <summary>
        /// Gets Xslt Uri that is used to transform the XML into formatted HTML
        /// </summary>
        public Uri XsltUri { get { return m_uriXslt; } }

        /// <summary>
        /// Gets the user name that will be passed to the remote server
        /// for authentication
        /// </summary>
        public string UserName { get { return m_strUserName; } }

        /// <summary>
        /// Gets the password that will be used to authenticate to the remote server
        /// </summary>
        public string Password { get { return m_strPassword; } }
    }
}
