/*
 * Tests the weather client against a local HttpListener that answers each request with canned feed
 * XML chosen by the request's query. Serve starts the listener and a background thread that
 * records every query and answers it, then runs the test body. Its finally closes the listener,
 * which makes GetContext throw and ends the thread's loop. One test follows a station lookup into
 * a live-data request; the theory covers a feed that cannot be reached and a ZIP that the feed has
 * no station for.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;
using WeatherBug;
using Xunit;

namespace Velrenor.Tests.Extensibility
{
	public class WeatherBugTests
	{
		const string Station = "<aws:weather xmlns:aws=\"http://www.aws.com/aws\"><aws:station id=\"KSEA\" name=\"Sea-Tac\" zipcode=\"98188\" city=\"Seattle\" state=\"WA\" latitude=\"47.44\" longitude=\"-122.3\"/></aws:weather>";
		const string NoStation = "<aws:weather xmlns:aws=\"http://www.aws.com/aws\"><aws:station/></aws:weather>";
		// The forecast, which is not read, makes the live feed longer than the reader's first buffer.
		static readonly string Live = "<aws:weather xmlns:aws=\"http://www.aws.com/aws\"><aws:forecast>" + new StringBuilder().Insert(0, "Showers in the morning, then clearing. ", 400) + "</aws:forecast><aws:ob><aws:elevation units=\"ft\">430</aws:elevation><aws:humidity units=\"%\">81</aws:humidity><aws:pressure units=\"&quot;\">30.12</aws:pressure><aws:pressure-rate units=\"&quot;/h\">-0.01</aws:pressure-rate><aws:temp units=\"&amp;deg;F\">54.5</aws:temp><aws:wind-speed units=\"mph\">7</aws:wind-speed><aws:wind-direction>null</aws:wind-direction></aws:ob></aws:weather>";

		// Serves the feed on this machine (the address of the test project's App.config) and
		// records the query of every request. ZIP 00000 has no station, and live data for no
		// station fails.
		static void Serve(StringBuilder queries, Action run)
		{
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:48231/");
			listener.Start();
			Thread server = new Thread(() =>
			{
				try
				{
					while (listener.IsListening)
					{
						HttpListenerContext context = listener.GetContext();
						string query = context.Request.Url.Query;
						lock (queries) queries.Append(query).Append('\n');
						// An empty StationId is answered with status 500, yet still with a body,
						// so live data requested for no station fails.
						if (query.Contains("StationId=&"))
							context.Response.StatusCode = 500;
						// ZIP 00000 gets an empty station, RequestType=1 gets the station, and
						// every other request gets the live data.
						byte[] body = Encoding.UTF8.GetBytes(query.Contains("ZipCode=00000") ? NoStation : query.Contains("RequestType=1") ? Station : Live);
						context.Response.OutputStream.Write(body, 0, body.Length);
						context.Response.Close();
					}
				}
				catch (Exception) { }
			});
			server.IsBackground = true;
			server.Start();
			try { run(); }
			finally { listener.Close(); }
		}

		[Fact]
		public void ReadsTheStationAndItsLiveDataForTheZipGiven()
		{
			StringBuilder queries = new StringBuilder();
			// The ZIP includes a +4 suffix; the query and SetYourZipCode are expected to use only
			// the first five digits.
			WeatherBugClass weather = new WeatherBugClass("98188-1234");
			// Before any fetch, no units are known.
			Assert.Equal("", weather.TemperatureUnits);
			Serve(queries, () => weather.GetWeatherData());

			Assert.True(weather.DataIsReady, weather.Error);
			Assert.Contains("RequestType=1&ZipCode=98188&", queries.ToString());
			Assert.Contains("StationId=KSEA", queries.ToString());
			Assert.Equal("Sea-Tac", weather.StationName);
			Assert.Equal(54.5, weather.Temperature);
			// The feed's units attribute reads &amp;deg;F; the client is expected to report degF.
			Assert.Equal("degF", weather.TemperatureUnits);
			Assert.Equal(7, weather.WindSpeed);
			// The feed's wind direction text is "null", which is expected to come back as None.
			Assert.Equal("None", weather.WindDirection);
			Assert.Equal("98188", weather.SetYourZipCode);
		}

		[Theory]
		[InlineData("12345", false)]
		[InlineData("00000", true)]
		public void FeedNotAnsweringOrNotKnowingTheZipLeavesNoDataAndMarksTheZip(string zip, bool served)
		{
			WeatherBugClass weather = new WeatherBugClass();
			// Two seconds per request, well within the ten-second join below.
			weather.Timeout = 2000;
			weather.SetYourZipCode = zip;
			Assert.Equal(zip, weather.SetYourZipCode);
			// On a thread of its own, so that a fetch that never ends fails the test.
			Thread fetch = new Thread(() => weather.GetWeatherData()) { IsBackground = true };
			Action run = () => { fetch.Start(); Assert.True(fetch.Join(10000), "GetWeatherData did not return"); };
			// When served, ZIP 00000 gets an empty station and the following live request gets a
			// 500. When not served, nothing listens and the connection fails.
			if (served)
				Serve(new StringBuilder(), run);
			else
				run();

			Assert.False(weather.DataIsReady);
			// Both cases are expected to give the same error text and to mark the current ZIP as
			// 99999.
			Assert.Equal("Request Timeout", weather.Error);
			Assert.Equal("99999", weather.CurrentZipCode);
		}
	}
}
