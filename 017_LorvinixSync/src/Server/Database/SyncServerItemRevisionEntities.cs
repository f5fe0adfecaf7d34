using System.Linq.Expressions;

namespace Lorvinix.Sync.Server.Database
{
	///<summary>
	///Container for database entities that are part of the repository and uniquely identify the
	///item / revision / other additional details that were submitted.  Allows SubmitItem to be minimally
	///invasive to implement the detection and resolution of conflicts.
	///</summary>
	public class SyncServerItemRevisionEntities
	{
		///<summary>
		///Gets the item entity
		///</summary>
		public ISyncServerItemEntity Item { get; set; }

		///<summary>
		///Gets the revision entity
		///</summary>
		public ISyncServerRevisionEntity Revision { get; set; }
	}
}
