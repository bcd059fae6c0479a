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
		private bool Cache = false;
		private bool DataComplete = false;
		private XmlTextReader  XMLR;

		#endregion

		public WeatherBugClass()
		{
			
		}

		public WeatherBugClass(string ZipCodeForData)
		{
			// Keeps the first five characters; a shorter string makes Substring throw.
			_ZipCode = ZipCodeForData.Substring(0,5);
		}

		#region Destructor

		~WeatherBugClass()
		{
			// XMLR is set only by GetURL, so it is closed only after a fetch has completed.
			if (DataComplete)
			{
				XMLR.Close();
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

		public string StationZipCode
		{ get { return _ZipCode; } }

		public string CurrentZipCode
		{ get { return _ZipCode; } }

		#region Zipcode

		// The feed's address comes from the application's config (appSettings key
		// "WeatherBugFeed"); without it the public feed is used.
		private static string FeedAddress = System.Configuration.ConfigurationManager.AppSettings["WeatherBugFeed"] ?? "http://datafeed.weatherbug.com/GetXml.aspx";

		private string _zip = "99999";
		public string SetYourZipCode
		{ 
			get{ return _ZipCode; }
			set{
				// Only five-character values are accepted; anything else becomes "99999".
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
				// Setting the interval also pushes the next allowed request to now plus the new
				// value.
				StartTime = System.DateTime.Now.AddSeconds( RetryInterval );
			}
		}
		#endregion

		#region Time out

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
			GetWeatherData("0");
		}

		public void ReSetCache()
		{
			if (Cache == true)
			{
				Cache = false;
			}
		}

	
		public void GetWeatherData(string YourZipCode)
		{
			_Error = "";
			

			// "0" means keep the zip code already set; the parameterless overload passes it.
			if (YourZipCode != "0")
				_ZipCode = YourZipCode;
		

			// A different zip code clears the cache so the station lookup below runs again for the
			// new area.
			if ( _zip != _ZipCode)
			{
				 _zip = _ZipCode;
				Cache = false;
			}

			// Stays false until the whole response is parsed, so DataIsReady reports false while a
			// fetch is in progress or after one fails.
			DataComplete = false;

			// Pumps the message loop until StartTime so the host UI stays responsive while
			// requests are held to one per RetryInterval; with the default of 2, a call made 0.5 s
			// after a success waits about 1.5 s.
			if (StartTime > System.DateTime.Now)
				while( StartTime > System.DateTime.Now)
					Application.DoEvents();
			
			try
			{
				if (Cache == false)
				{ 
				//Get StationId From ZipCode
                    
					XmlTextReader XMLR1 = GetURL(FeedAddress + "?PartnerID=YOUR_PARTNER_ID&RequestType=1&ZipCode=" + _zip + "&ListType=1");
					XMLR1.MoveToContent();

					data = XMLR1.NodeType.ToString() + " " + XMLR1.Name;
					XMLR1.Read();
					data = XMLR1.NodeType.ToString() + " " + XMLR1.Name;

					if (XMLR1.MoveToAttribute("id")) //Get StationID
						_StationID = XMLR1.ReadContentAsString();
			
					if (XMLR1.MoveToAttribute("name"))//Get StationName
						_StationName = XMLR1.ReadContentAsString();
			
					if (XMLR1.MoveToAttribute("zipcode"))
						_ZipCode = XMLR1.ReadContentAsString();

					if(XMLR1.MoveToAttribute("city")) //Get City
						_City = XMLR1.ReadContentAsString();

					if(XMLR1.MoveToAttribute("state")) //Get State
						_State = XMLR1.ReadContentAsString();

					if(XMLR1.MoveToAttribute("latitude")) //Get Latitude
						_Latitude = XMLR1.ReadContentAsDouble();

					if(XMLR1.MoveToAttribute("longitude"))//Get Longitude
						_Longitude = XMLR1.ReadContentAsDouble();

					XMLR1.Close();
				}

				XmlTextReader XMLR2 = GetURL(FeedAddress + "?PartnerID=YOUR_PARTNER_ID&RequestType=3&StationId=" +  _StationID +"&UnitType=0");
				XMLR2.MoveToContent();
				string a;
			
			
				// Elevation belongs to the station, so it is read only on the pass that also
				// looked the station up.
				if (Cache == false)
				{
					#region Process Result data
					// The reader only moves forward, so these scans rely on the feed listing
					// elevation, humidity, pressure, pressure-rate, temp, wind-speed and
					// wind-direction in that order; an element read out of order is never found.
					while(!XMLR2.EOF)
					{
						XMLR2.Read();	
						a = XMLR2.Name;
						if (a == "aws:elevation")
						{ break;}
				
					}
					
					if (XMLR2.MoveToAttribute("units")) //Get units
					{
						_ElevationUnits = XMLR2.ReadContentAsString();
						_Elevation = Convert.ToDouble(XMLR2.ReadString()); //Get value
					}
			
			}
			while(!XMLR2.EOF)  //Get Humidity Status
			{

				XMLR2.Read();	
				a = XMLR2.Name;
				if (a == "aws:humidity")
					break;
			}

			if (XMLR2.MoveToAttribute("units")) //Get units
			{
				_HumidityUnits = XMLR2.ReadContentAsString();
				_Humidity = Convert.ToDouble(XMLR2.ReadString());//Get Value
			}

			while(!XMLR2.EOF) // Get pressure data- stat
			{

				XMLR2.Read();	
				a = XMLR2.Name;
				if (a == "aws:pressure")
					break;
			}

			// Only the value is taken here; the pressure units come from the pressure-rate element
			// read next.
			if (XMLR2.MoveToAttribute("units")) //Get Value
			{
				_Pressure = Convert.ToDouble(XMLR2.ReadString());
			}

			while(!XMLR2.EOF) // Get pressure data- rate
			{

				XMLR2.Read();	
				a = XMLR2.Name;
				if (a == "aws:pressure-rate")
					break;
			}

			if (XMLR2.MoveToAttribute("units")) // Get Units
				_PressureUnits = XMLR2.ReadContentAsString();
					

			while(!XMLR2.EOF)// Get Temp
			{

				XMLR2.Read();	
				a = XMLR2.Name;
				if (a == "aws:temp")
					break;
			}

			if (XMLR2.MoveToAttribute("units"))
			{
				_TempUnits = XMLR2.ReadContentAsString();
				_Temperature = Convert.ToDouble(XMLR2.ReadString());
			}

			while(!XMLR2.EOF)//Get wind data
			{

				XMLR2.Read();	
				a = XMLR2.Name;
				if (a == "aws:wind-speed")
					break;
			}

			if (XMLR2.MoveToAttribute("units"))
			{	
				_WindSpeedUnits = XMLR2.ReadContentAsString();
				_WindSpeed = Convert.ToDouble(XMLR2.ReadString());
			}

			while(!XMLR2.EOF)
			{

				XMLR2.Read();	
				a = XMLR2.Name;
				if (a == "aws:wind-direction")
				{
					_WindDirection = XMLR2.ReadString();
					// The feed can send the text "null" when there is no direction; it is shown as
					// "None".
					if (_WindDirection.ToLower() == "null")
						_WindDirection  = "None";
					break;
				}
			}
					
       
			#endregion				
			Cache = true;
			DataComplete = true;
			  
			#region sloppy stuff
			
			XMLR2.Close();

			#endregion	

			// The next call waits until this moment, counted from the end of this fetch.
			StartTime = System.DateTime.Now.AddSeconds(RetryInterval); //Set next start time for update
			}
				#region catch...
			catch (Exception x) 
			{ 
				Cache = false;
				// "99999" marks the zip code as not valid so callers can tell the data failed.
				_ZipCode = "99999"; // to show that data isn't ready or is invalid.
			}
			#endregion	

		}

		internal XmlTextReader  GetURL(string URL)
		{

			Uri g = new Uri(URL);
	
			
				HttpWebRequest  req = (HttpWebRequest)WebRequest.Create(g);
				// Milliseconds; the default 30000 is 30 seconds.
				req.Timeout = _Timeout;
				req.Method = "GET";
			
			try
			{
				HttpWebResponse reply = (HttpWebResponse) req.GetResponse();
				XMLR = new XmlTextReader (reply.GetResponseStream());
			
				reply.Close();
			}
			catch
			{
				// Any failure of the request is reported as a timeout. No reader is returned (not the
				// last one, already closed), so the caller fails into its catch.
				XMLR = null;
				_Error = "Request Timeout";
				_ZipCode = "99999"; 
			}

			return XMLR;
		}

		#endregion


	}

}
