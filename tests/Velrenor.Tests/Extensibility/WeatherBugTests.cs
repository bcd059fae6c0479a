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
		const string Live = "<aws:weather xmlns:aws=\"http://www.aws.com/aws\"><aws:ob><aws:elevation units=\"ft\">430</aws:elevation><aws:humidity units=\"%\">81</aws:humidity><aws:pressure units=\"&quot;\">30.12</aws:pressure><aws:pressure-rate units=\"&quot;/h\">-0.01</aws:pressure-rate><aws:temp units=\"&amp;deg;F\">54.5</aws:temp><aws:wind-speed units=\"mph\">7</aws:wind-speed><aws:wind-direction>null</aws:wind-direction></aws:ob></aws:weather>";

		// Serves the feed on this machine (the address of the test project's App.config) and
		// records the query of every request.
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
						byte[] body = Encoding.UTF8.GetBytes(query.Contains("RequestType=1") ? Station : Live);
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
			WeatherBugClass weather = new WeatherBugClass("98188-1234");
			Assert.Equal("", weather.TemperatureUnits);
			Serve(queries, () => weather.GetWeatherData());

			Assert.True(weather.DataIsReady, weather.Error);
			Assert.Contains("RequestType=1&ZipCode=98188&", queries.ToString());
			Assert.Contains("StationId=KSEA", queries.ToString());
			Assert.Equal("Sea-Tac", weather.StationName);
			Assert.Equal(54.5, weather.Temperature);
			Assert.Equal("degF", weather.TemperatureUnits);
			Assert.Equal(7, weather.WindSpeed);
			Assert.Equal("None", weather.WindDirection);
			Assert.Equal("98188", weather.SetYourZipCode);
		}

		[Fact]
		public void FeedNotAnsweringLeavesNoDataAndMarksTheZip()
		{
			WeatherBugClass weather = new WeatherBugClass();
			weather.Timeout = 2000;
			weather.SetYourZipCode = "12345";
			Assert.Equal("12345", weather.SetYourZipCode);
			weather.GetWeatherData();

			Assert.False(weather.DataIsReady);
			Assert.Equal("Request Timeout", weather.Error);
			Assert.Equal("99999", weather.CurrentZipCode);
		}
	}
}
