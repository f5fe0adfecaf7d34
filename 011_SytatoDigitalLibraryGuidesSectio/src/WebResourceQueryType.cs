namespace Sytato.DigitalLibrary.Guides.Sections
{
	/// <summary>
	/// Format of the query string sent for a web resource; None sends no typed query.
	/// </summary>
	public enum WebResourceQueryType
	{
        // ReSharper disable UnusedMember.Global
        // ReSharper disable InconsistentNaming

        None,

        /// <summary>
		/// A text string that contains a valid Bible Reference combined with a rid key.
		/// 
		/// Example: (gen123 by rid=bible:92)
		/// </summary>
		BibleReference,
		
		/// <summary>
		/// A key value pair containing a conceptId and an rid.
		/// 
		/// Example: cvcObject.conceptId=arkofthecovenant&amp;cvcObject.rid=rwp:vg:grove
		/// </summary>
		LcvConcept
        
        // ReSharper restore InconsistentNaming
        // ReSharper restore UnusedMember.Global
    }
}
