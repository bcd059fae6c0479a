/*
 * Checks how LibraryManager loads libraries from the folder of its own assembly: which types a
 * basic or full licence makes visible, how types and members are looked up by name, and where the
 * doc comments come from. The tests put files into that folder and remove them in finally blocks.
 * Because the manager's lists are static, every test that runs discovery joins the
 * "LibraryManager" collection and never runs in parallel with another.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using KPL.Extensibility.Libraries;
using Xunit;

namespace Velrenor.Tests.Extensibility
{
	// LibraryManager's lists are static: every test that discovers libraries runs in this collection.
	[CollectionDefinition("LibraryManager", DisableParallelization = true)]
	public class LibraryManagerCollection { }

	[Collection("LibraryManager")]
	public class LibraryManagerTests
	{
		static string Folder
		{
			// The folder that holds LibraryManager's assembly, which is where the tests place
			// their library files.
			get { return Path.GetDirectoryName(typeof(LibraryManager).Assembly.Location); }
		}

		[Fact]
		public void FindsLibrariesBesideItOnlyWithTheFullLicence()
		{
			// A file that is no .NET assembly lies beside the libraries and is passed over.
			string broken = Path.Combine(Folder, "NotALibrary.dll");
			// The test expects discovery to skip this file without an exception.
			File.WriteAllText(broken, "not an assembly");
			try
			{
				// With false, the basic licence, the type is not visible.
				LibraryManager.DiscoverExtensions(false);
				Assert.Null(LibraryManager.GetType("WeatherBugClass"));

				LibraryManager.DiscoverExtensions(true);
				Assert.True(LibraryManager.DoneLoading);
				ExtensionType weather = LibraryManager.GetType("WeatherBug.WeatherBugClass");
				Assert.NotNull(weather);
				// Looking the type up by name and by its CLR type returns the same ExtensionType
				// object.
				Assert.Same(weather, LibraryManager.GetType(typeof(WeatherBug.WeatherBugClass)));
				Assert.Contains("WeatherBug", LibraryManager.GetNamespaces());
				Assert.Contains(weather, LibraryManager.GetNamespaceTypes("WeatherBug", true));
				Assert.Equal("GetWeatherData", LibraryManager.GetMember("WeatherBug.WeatherBugClass.GetWeatherData").Name);
				Assert.Null(LibraryManager.GetMember("Temperature"));
				// A parameter of a library's own type is found by its library name.
				Assert.Equal("Intersects", LibraryManager.GetMember("Drawing.Circle.Intersects(DrawingLibrary.Circle)").Name);
				// Finds the Temperature property in the type's CodeDom declaration and checks that
				// its type is kept as Decimal.
				System.CodeDom.CodeMemberProperty temperature = null;
				foreach (System.CodeDom.CodeTypeMember member in weather.TypeDeclaration.Members)
					if (member.Name == "Temperature") temperature = (System.CodeDom.CodeMemberProperty)member;
				Assert.Equal("Decimal", temperature.Type.BaseType);
			}
			finally
			{
				File.Delete(broken);
			}
		}

		[Fact]
		public void DocCommentsComeFromTheLibrarysXmlOrArePlaceholders()
		{
			string xml = Path.Combine(Folder, "WeatherBug.xml");
			// With no XML beside the library, each member gets a generated placeholder summary.
			File.Delete(xml);
			LibraryManager.DiscoverExtensions(true);
			Assert.Equal("A description of property 'WeatherBugClass.Temperature' is not available",
				DocComments.GetMember("WeatherBug.WeatherBugClass", "Temperature").Summary);

			File.WriteAllText(xml, "<doc><members><member name=\"P:WeatherBug.WeatherBugClass.Temperature\"><summary>The temperature now.</summary></member></members></doc>");
			try
			{
				((IList)typeof(DocComments).GetField("RegisteredComments", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
				LibraryManager.DiscoverExtensions(true);
				Assert.Equal("The temperature now.", DocComments.GetMember("WeatherBug.WeatherBugClass", "Temperature").Summary);
				// Pressure has no entry in the XML, so the lookup gives null.
				Assert.Null(DocComments.GetMember("WeatherBug.WeatherBugClass", "Pressure"));
			}
			finally
			{
				File.Delete(xml);
			}
		}
	}
}
