/*
 * Checks that discovery with the basic licence, false, loads the 3D game, UI and input libraries
 * and finds their types and members by dotted name.
 */
using KPL.Extensibility.Libraries;
using Xunit;

namespace Velrenor.Tests.Game3D
{
	[Collection("LibraryManager")]
	public class CatalogueTests
	{
		[Fact]
		public void KplGame3DLoadsWithTheBasicLicence()
		{
			LibraryManager.DiscoverExtensions(false);
			Assert.NotNull(LibraryManager.GetType("GameUI3D.TextLabel"));
			Assert.NotNull(LibraryManager.GetType("Game3D.Model3D"));
			Assert.NotNull(LibraryManager.GetMember("Game3D.Game3D.CreateCamera"));
			Assert.NotNull(LibraryManager.GetMember("GameInput.Joystick.Stick1"));
		}
	}
}
