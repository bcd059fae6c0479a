/*
 * Checks Elrora's non-visual parts. These are the exception processors that write to the console
 * or to an XML log, the lookup of embedded resources, ImageCollection with its change events and
 * read-only mode, and the property-grid editors and type converters. Each test builds its own
 * objects and files. The console test swaps Console.Out and puts it back in a finally block, so
 * other tests still write to the real output.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Xml;
using Elrora;
using Elrora.Design;
using Elrora.Windows.Forms;
using Xunit;

namespace Velrenor.Tests.Elrora
{
	public class InfrastructureTests
	{
		[Fact]
		public void DefaultExceptionProcessorWritesTheExceptionAndItsInformation()
		{
			NameValueCollection info = new NameValueCollection();
			info.Add("user", "ann");
			// Everything the processor prints goes into this writer, so the asserts below can
			// search its text.
			StringWriter console = new StringWriter();
			TextWriter old = Console.Out;
			Console.SetOut(console);
			try
			{
				NameValueCollection config = new NameValueCollection();
				config["trace"] = "false";
				Assert.False(new DefaultExceptionProcessor().ProcessException(new InvalidOperationException("boom"), info, config, new Hashtable()));
			}
			finally
			{
				// This runs in finally so that Console.Out is restored even if ProcessException
				// throws.
				Console.SetOut(old);
			}
			Assert.Contains("System.InvalidOperationException: boom", console.ToString());
			Assert.Contains("[user] = ann", console.ToString());

			NameValueCollection bad = new NameValueCollection();
			// A "console" setting of "yes" makes ProcessException throw FormatException.
			bad["console"] = "yes";
			Assert.Throws<FormatException>(() => new DefaultExceptionProcessor().ProcessException(new Exception(), info, bad, null));
		}

		[Fact]
		public void XmlLogExceptionProcessorAppendsToItsLogWithTheStylesheet()
		{
			// A fresh folder under the temp path means the log starts empty, so the count of
			// exactly two entries holds.
			string folder = Path.Combine(Path.GetTempPath(), "elrora-log-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			string file = Path.Combine(folder, "Errors.xml");
			XmlLogExceptionProcessor processor = new XmlLogExceptionProcessor(file, TimeSpan.Zero, "*");
			NameValueCollection info = new NameValueCollection();
			info.Add("page", "home");
			// The inner exception is written as an Exception element nested inside the outer one.
			// Each info entry becomes an Item element whose name attribute is its key, as the
			// XPath queries below check.
			processor.ProcessException(new ApplicationException("outer", new ArgumentException("inner")), info, new NameValueCollection(), null);
			processor.ProcessException(new Exception("second"), new NameValueCollection(), new NameValueCollection(), null);

			XmlDocument log = new XmlDocument();
			log.Load(file);
			// Both calls append to the same file, giving two Exception elements under the
			// Exceptions root.
			Assert.Equal(2, log.SelectNodes("/Exceptions/Exception").Count);
			Assert.Equal("outer", log.SelectSingleNode("/Exceptions/Exception[1]/Message").InnerText);
			Assert.Equal("inner", log.SelectSingleNode("/Exceptions/Exception[1]/Exception/Message").InnerText);
			Assert.Equal("home", log.SelectSingleNode("//Item[@name='page']").InnerText);
			// The log carries an xml-stylesheet processing instruction that names exceptions.xslt.
			// The processor writes that file in the same folder, and it is loaded from there
			// below.
			Assert.Contains("exceptions.xslt", log.SelectSingleNode("/processing-instruction('xml-stylesheet')").Value);

			// The stylesheet written beside the log turns it into a page.
			System.Xml.Xsl.XslCompiledTransform xslt = new System.Xml.Xsl.XslCompiledTransform();
			xslt.Load(Path.Combine(folder, "exceptions.xslt"));
			StringWriter html = new StringWriter();
			// Transforming the log proves the stylesheet loads and renders each message as a table
			// cell.
			xslt.Transform(log, null, html);
			Assert.Contains("<td>second</td>", html.ToString());

			// A partitioned log goes into a dated file.
			NameValueCollection config = new NameValueCollection();
			// "P7D" is an ISO 8601 duration of seven days. With it the processor writes to a file
			// whose name has today's date appended as -yyyy-MM-dd.
			config["partition"] = "P7D";
			processor.ProcessException(new Exception("dated"), new NameValueCollection(), config, null);
			Assert.True(File.Exists(Path.Combine(folder, "Errors" + DateTime.Now.ToString("-yyyy-MM-dd") + ".xml")));
			Directory.Delete(folder, true);
		}

		[Fact]
		public void ResourceUtilityFindsResourcesFromTheTypesNamespace()
		{
			// The resource name is relative to the namespace of the given type, so
			// "Exceptions.exceptions.xslt" is found next to XmlLogExceptionProcessor.
			using (Stream stream = ResourceUtility.GetEmbeddedResource("Exceptions.exceptions.xslt", typeof(XmlLogExceptionProcessor)))
				Assert.NotNull(stream);
			// Missing resources, whether a stream or an image, come back as null rather than
			// throwing.
			Assert.Null(ResourceUtility.GetEmbeddedResource("none.txt", typeof(XmlLogExceptionProcessor)));
			Assert.Null(ResourceUtility.GetEmbeddedImage("none.png", typeof(XmlLogExceptionProcessor)));
		}

		[Fact]
		public void CollectionsReportChangesAndCanBeFrozen()
		{
			ImageCollection images = new ImageCollection();
			ArrayList log = new ArrayList();
			images.Added += delegate(object s, CollectionChangeEventArgs e) { log.Add("added"); };
			images.Removed += delegate(object s, CollectionChangeEventArgs e) { log.Add("removed " + ((Image)e.Element).Width); };

			// The 48×16 strip is cut into 16×16 tiles, giving 48 / 16 = 3 images. Each image
			// raises Added.
			images.AddStrip(new Bitmap(48, 16));
			Assert.Equal(3, images.Count);
			// MakeStrip(1, 2) yields 32×16, which is two 16-pixel tiles placed side by side.
			Assert.Equal(new Size(32, 16), images.MakeStrip(1, 2).Size);
			// Clear raises Removed once for each image, so the log ends with three removals of
			// width 16 after the three adds.
			images.Clear();
			Assert.Equal(new object[] { "added", "added", "added", "removed 16", "removed 16", "removed 16" }, log.ToArray());
			// Once the collection is empty, MakeStrip(0, 1) has no images to use and throws
			// ArgumentOutOfRangeException.
			Assert.Throws<ArgumentOutOfRangeException>(() => images.MakeStrip(0, 1));

			images.Add(new Bitmap(4, 4));
			// After MakeReadOnly, Add, Clear, RemoveAt and the indexer setter each throw
			// ElroraException, and the one image stays in place.
			images.MakeReadOnly();
			Assert.True(images.IsReadOnly);
			ElroraException e = Assert.Throws<ElroraException>(() => images.Add(new Bitmap(4, 4)));
			Assert.Contains("Elrora.Windows.Forms.ImageCollection is read only", e.Message);
			Assert.Throws<ElroraException>(() => images.Clear());
			Assert.Throws<ElroraException>(() => images.RemoveAt(0));
			Assert.Throws<ElroraException>(() => images[0] = new Bitmap(2, 2));
			Assert.Equal(1, images.Count);
		}

		[Fact]
		public void PropertyGridEditorsAndConvertersKeepTheValues()
		{
			StringCollection strings = new StringCollection();
			strings.AddRange(new string[] { "a", "b" });
			// Called with a null context and provider, the editor returns the very instance it was
			// given and leaves its contents as they were.
			Assert.Same(strings, new StringCollectionEditor().EditValue(null, null, strings));
			Assert.Equal(new string[] { "a", "b" }, new ArrayList(strings).ToArray());

			StringDictionary dictionary = new StringDictionary();
			dictionary["k"] = "v";
			Assert.Same(dictionary, new StringDictionaryEditor().EditValue(null, null, dictionary));
			Assert.Equal("v", dictionary["k"]);

			VersionTypeConverter version = new VersionTypeConverter();
			Assert.Equal(new Version(1, 2, 3), version.ConvertFrom("1.2.3"));
			// Version 1.2 converts to "1.2" with no build or revision parts added.
			Assert.Equal("1.2", version.ConvertTo(new Version(1, 2), typeof(string)));

			TypeTypeConverter type = new TypeTypeConverter();
			// A type converted to text and back gives typeof(int) again.
			Assert.Equal(typeof(int), type.ConvertFrom(type.ConvertTo(typeof(int), typeof(string))));
			Assert.Equal(5, type.GetStandardValues().Count);

			// The static helpers convert text to a target Type and give the default value for a
			// type named by its full name.
			Assert.Equal(12, UnknownTypeConverter.ConvertValue("12", typeof(int), null));
			Assert.Equal(0, UnknownTypeConverter.GetDefaultValueForType("System.Int32"));
			Assert.Equal("7", new UnknownTypeConverter().ConvertTo(7, typeof(string)));
		}
	}
}
