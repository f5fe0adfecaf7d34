/*
 * Checks that the updater next to the test assembly exits with code 2 when given two arguments.
 */
using System.IO;
using Xunit;

namespace Programs.Tests
{
	public class UpdaterTests
	{
		[Fact]
		public void UpdaterWantsOneArgument()
		{
			string updater = Path.Combine(Path.GetDirectoryName(typeof(UpdaterTests).Assembly.Location), "BRIVIVEX.Updater.exe");
			Assert.Equal(2, Wait.Run(updater, "a b"));
		}
	}
}
