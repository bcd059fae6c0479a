/*
 * Fetches current weather for a five-digit zip code from a web XML feed in two GET requests: a
 * station lookup by zip (RequestType=1), then current conditions for that station's id
 * (RequestType=3), each read forward-only with an XmlTextReader. Station details are cached while
 * the zip code stays the same and no call fails, and ReSetCache forces a new lookup. Calls are
 * paced through StartTime, which each success or each set of SecondsToRetry moves forward. A
 * failure sets the zip code to "99999" and clears the cache, and DataIsReady is true only after a
 * full read.
 */
using System;
using System.Xml;
using System.Net;
using System.IO;
using System.Windows.Forms;

namespace WeatherBug
{
	[KPL.Extensibility.Extension]
	[KPL.Extensibility.NamespaceAlias("WeatherBug")]
	public class WeatherBugClass
	{
		#region Variables
		
		private double _Latitude = 0;
		private double _Longitude = 0;
		private double _Humidity = 0;
		private double _Temperature = 0;
		private double _Elevation = 0;
		private double _WindSpeed = 0;
		private double _Pressure = 0;
		private string _StationID = "";
		private string _StationName = "";
		private string _ZipCode = "";
		private string _City = "";
		private string _State = "";
		private string _TempUnits = "";
		private string _ElevationUnits = "";
		private string _HumidityUnits = "";
		private string _WindSpeedUnits = "";
		private string _WindDirection = "";
		private string _PressureUnits = "";
		private string data = "";
		private bool _StationCached = false;
		private bool DataComplete = false;
		private XmlTextReader  _Reader;

		#endregion

		public WeatherBugClass()
		{
			
		}

		public WeatherBugClass(string ZipCodeForData)
		{
			// Keeps the first five characters, so "98052-1234" becomes "98052"; a shorter string
			// makes Substring throw.
			_ZipCode = ZipCodeForData.Substring(0,5);
		}

		#region Destructor

		~WeatherBugClass()
		{
			// _Reader is set only by GetURL, so it is closed only after a fetch has completed.
			if (DataComplete)
			{
				_Reader.Close();
			}
		}

		#endregion

		#region Properties

		public string StationName
		{	get{ return _StationName;} }
		
		public double Temperature
		{ get{ return _Temperature;} }

		/// <summary>
		/// Drops the first character of the units text and every ';'; empty before any data.
		/// </summary>
		public string TemperatureUnits
		{ get{ return _TempUnits.Substring(Math.Min(1, _TempUnits.Length)).Replace(";","");} }

		public double Pressure
		{ get{return _Pressure;} }

		public string PressureUnits
		{ get{return _PressureUnits;} }

		public double WindSpeed
		{ get{return _WindSpeed;} }

		public string WindUnits
		{ get{return _WindSpeedUnits;} }

		public string WindDirection
		{ get{	return _WindDirection;	} }

		/// <summary>
		/// After a station lookup this holds the zipcode attribute returned by the feed, not
		/// necessarily the zip code that was asked for.
		/// </summary>
		public string StationZipCode
		{ get { return _ZipCode; } }

		public string CurrentZipCode
		{ get { return _ZipCode; } }

		#region Zipcode

		// The feed's address comes from the application's config (appSettings key
		// "WeatherBugFeed"); without it the public feed is used.
		private static string FeedAddress = System.Configuration.ConfigurationManager.AppSettings["WeatherBugFeed"] ?? "http://datafeed.weatherbug.com/GetXml.aspx";

		/// <summary>
		/// Starts as "99999" while _ZipCode starts empty, so the first fetch always clears the
		/// cache and looks up the station.
		/// </summary>
		private string _CachedZipCode = "99999";
		public string SetYourZipCode
		{ 
			get{ return _ZipCode; }
			set{
				// Any other length stores "99999", the same value a failed fetch leaves behind.
				if (value.Length == 5)
					_ZipCode = value;
				else
					_ZipCode = "99999";
			}
		}
		#endregion

		public bool DataIsReady
		{ get{ return DataComplete; } }
				

		#region timer
		private int  RetryInterval = 2;
		private System.DateTime StartTime = System.DateTime.Now;

		public int  SecondsToRetry
		{
			get { return RetryInterval; }
			set {
				RetryInterval = value;
				// Setting this also delays the next fetch, e.g. 10 makes the next GetWeatherData
				// wait about 10 seconds from now.
				StartTime = System.DateTime.Now.AddSeconds( RetryInterval );
			}
		}
		#endregion

		#region Time out

		/// <summary>
		/// Milliseconds, as HttpWebRequest.Timeout expects, so the default is 30 seconds per
		/// request.
		/// </summary>
		int _Timeout = 30000;


		public int Timeout
		{ 	get{	return _Timeout; } 
			set{
				_Timeout = value;
			}
		}

		string _Error = "";

		public string Error
		{ get{ return _Error;} }

		#endregion

		#endregion

		#region Methods

		public void GetWeatherData()
		{
			// "0" means keep the current _ZipCode.
			GetWeatherData("0");
		}

		public void ReSetCache()
		{
			if (_StationCached == true)
			{
				_StationCached = false;
			}
		}

	
		public void GetWeatherData(string YourZipCode)
		{
			_Error = "";
			

			if (YourZipCode != "0")
				_ZipCode = YourZipCode;
		

			// Trace: if the station lookup returned zip "98053" for a request with "98052", the
			// next call with "0" sees "98052" != "98053", clears the cache and looks up by
			// "98053".
			if ( _CachedZipCode != _ZipCode)
			{
				 _CachedZipCode = _ZipCode;
				_StationCached = false;
			}

			// Cleared before the wait, so DataIsReady stays false during the wait and after any
			// failure below.
			DataComplete = false;

			// Blocks the caller until StartTime passes, pumping Windows messages so the form keeps
			// responding.
			if (StartTime > System.DateTime.Now)
				while( StartTime > System.DateTime.Now)
					Application.DoEvents();
			
			try
			{
				if (_StationCached == false)
				{ 
				//Get StationId From ZipCode
                    
					XmlTextReader stationReader = GetURL(FeedAddress + "?PartnerID=YOUR_PARTNER_ID&RequestType=1&ZipCode=" + _CachedZipCode + "&ListType=1");
					stationReader.MoveToContent();

					data = stationReader.NodeType.ToString() + " " + stationReader.Name;
					stationReader.Read();
					data = stationReader.NodeType.ToString() + " " + stationReader.Name;

					// Attributes are read from the node that the single Read reached; an attribute
					// that is not found leaves its field with the value it had before.
					if (stationReader.MoveToAttribute("id")) //Get StationID
						_StationID = stationReader.ReadContentAsString();
			
					if (stationReader.MoveToAttribute("name"))//Get StationName
						_StationName = stationReader.ReadContentAsString();
			
					if (stationReader.MoveToAttribute("zipcode"))
						_ZipCode = stationReader.ReadContentAsString();

					if(stationReader.MoveToAttribute("city")) //Get City
						_City = stationReader.ReadContentAsString();

					if(stationReader.MoveToAttribute("state")) //Get State
						_State = stationReader.ReadContentAsString();

					if(stationReader.MoveToAttribute("latitude")) //Get Latitude
						_Latitude = stationReader.ReadContentAsDouble();

					if(stationReader.MoveToAttribute("longitude"))//Get Longitude
						_Longitude = stationReader.ReadContentAsDouble();

					stationReader.Close();
				}

				// Uses the station id just read, or the cached one when the lookup was skipped.
				XmlTextReader conditionsReader = GetURL(FeedAddress + "?PartnerID=YOUR_PARTNER_ID&RequestType=3&StationId=" +  _StationID +"&UnitType=0");
				conditionsReader.MoveToContent();
				string elementName;
			
			
				// Elevation is read only on a fresh lookup; cached calls keep the earlier value.
				if (_StationCached == false)
				{
					#region Process Result data
					// Every scan only moves forward, so the elements must come in the order
					// elevation, humidity, pressure, pressure-rate, temp, wind-speed,
					// wind-direction; a missing one runs the reader to EOF and every later field
					// keeps its old value.
					while(!conditionsReader.EOF)
					{
						conditionsReader.Read();	
						elementName = conditionsReader.Name;
						if (elementName == "aws:elevation")
						{ break;}
				
					}
					
					if (conditionsReader.MoveToAttribute("units")) //Get units
					{
						_ElevationUnits = conditionsReader.ReadContentAsString();
						_Elevation = Convert.ToDouble(conditionsReader.ReadString()); //Get value
					}
			
			}
			while(!conditionsReader.EOF)  //Get Humidity Status
			{

				conditionsReader.Read();	
				elementName = conditionsReader.Name;
				if (elementName == "aws:humidity")
					break;
			}

			if (conditionsReader.MoveToAttribute("units")) //Get units
			{
				_HumidityUnits = conditionsReader.ReadContentAsString();
				_Humidity = Convert.ToDouble(conditionsReader.ReadString());//Get Value
			}

			while(!conditionsReader.EOF) // Get pressure data- stat
			{

				conditionsReader.Read();	
				elementName = conditionsReader.Name;
				if (elementName == "aws:pressure")
					break;
			}

			// Only the value is read here; the pressure units come from the pressure-rate
			// element's units attribute.
			if (conditionsReader.MoveToAttribute("units")) //Get Value
			{
				_Pressure = Convert.ToDouble(conditionsReader.ReadString());
			}

			while(!conditionsReader.EOF) // Get pressure data- rate
			{

				conditionsReader.Read();	
				elementName = conditionsReader.Name;
				if (elementName == "aws:pressure-rate")
					break;
			}

			if (conditionsReader.MoveToAttribute("units")) // Get Units
				_PressureUnits = conditionsReader.ReadContentAsString();
					

			while(!conditionsReader.EOF)// Get Temp
			{

				conditionsReader.Read();	
				elementName = conditionsReader.Name;
				if (elementName == "aws:temp")
					break;
			}

			if (conditionsReader.MoveToAttribute("units"))
			{
				_TempUnits = conditionsReader.ReadContentAsString();
				_Temperature = Convert.ToDouble(conditionsReader.ReadString());
			}

			while(!conditionsReader.EOF)//Get wind data
			{

				conditionsReader.Read();	
				elementName = conditionsReader.Name;
				if (elementName == "aws:wind-speed")
					break;
			}

			if (conditionsReader.MoveToAttribute("units"))
			{	
				_WindSpeedUnits = conditionsReader.ReadContentAsString();
				_WindSpeed = Convert.ToDouble(conditionsReader.ReadString());
			}

			while(!conditionsReader.EOF)
			{

				conditionsReader.Read();	
				elementName = conditionsReader.Name;
				if (elementName == "aws:wind-direction")
				{
					_WindDirection = conditionsReader.ReadString();
					// Feed text "null" in any case is shown as "None".
					if (_WindDirection.ToLower() == "null")
						_WindDirection  = "None";
					break;
				}
			}
					
       
			#endregion				
			// Both flags are set only when every read above has succeeded.
			_StationCached = true;
			DataComplete = true;
			  
			#region sloppy stuff
			
			conditionsReader.Close();

			#endregion	

			// With the default interval of 2, the next fetch may not start until 2 seconds from
			// now.
			StartTime = System.DateTime.Now.AddSeconds(RetryInterval); //Set next start time for update
			}
				#region catch...
			catch (Exception x) 
			{ 
				// Fields already updated during this attempt keep their new values, and _Error
				// stays empty unless GetURL set it.
				_StationCached = false;
				_ZipCode = "99999"; // to show that data isn't ready or is invalid.
			}
			#endregion	

		}

		/// <summary>
		/// Returns a reader over a buffered copy of the response body and stores it in _Reader,
		/// which the finalizer closes; a malformed URL makes the Uri constructor throw to the
		/// caller.
		/// </summary>
		internal XmlTextReader  GetURL(string URL)
		{

			Uri uri = new Uri(URL);
	
			
				HttpWebRequest  req = (HttpWebRequest)WebRequest.Create(uri);
				req.Timeout = _Timeout;
				req.Method = "GET";
			
			try
			{
				HttpWebResponse reply = (HttpWebResponse) req.GetResponse();
				// The body is copied whole, since closing the reply closes its stream before the
				// caller reads.
				MemoryStream body = new MemoryStream();
				// The copy lets the reply be closed right away while the caller still reads the
				// XML.
				reply.GetResponseStream().CopyTo(body);
				body.Position = 0;
				_Reader = new XmlTextReader (body);
			
				reply.Close();
			}
			catch
			{
				// Any failure of the request is reported as a timeout. No reader is returned (not the
				// last one, already closed), so the caller fails into its catch.
				_Reader = null;
				_Error = "Request Timeout";
				// Clears the zip code to "99999" as the caller's catch does, so a failed request
				// looks like invalid data there too.
				_ZipCode = "99999"; 
			}

			return _Reader;
		}

		#endregion


	}

}
