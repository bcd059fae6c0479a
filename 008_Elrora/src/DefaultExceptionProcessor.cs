using System;
using System.Diagnostics;
using System.Collections.Specialized;
using System.Collections;
using System.Xml;
using System.Text;
using System.Globalization;

namespace Elrora
{
	/// <summary>
	/// Default exception processor that output messages to the Console, Trace, and Debug 
	/// destinations.
	/// </summary>
	public class DefaultExceptionProcessor : IExceptionProcessor
	{
		private bool _enabled = true;

		/// <summary>
		/// Default ctor
		/// </summary>
		public DefaultExceptionProcessor()
		{
		}


		/// <summary>
		/// Specify whether the exception processor is enabled.
		/// </summary>
		public virtual bool Enabled
		{
			get
			{
				return _enabled;
			}
			set
			{
				_enabled  = value;
			}
		}


		/// <summary>
		/// Processes an exception.
		/// </summary>
		/// <param name="ex">The exception to be processed.</param>
		/// <param name="additionalInformation">The additional information that was specified when the handler was created.</param>
		/// <param name="configSettings">The exception handler configuration settings.</param>
		/// <param name="state">A Hashtable that the exception processor can use to store context data.</param>
		/// <returns>Returns true of further processing is required; false if no further processing is required.</returns>
		public virtual bool ProcessException( System.Exception ex, NameValueCollection additionalInformation, NameValueCollection configSettings, Hashtable state )
		{
			StringBuilder		sb = new StringBuilder();
			bool				writeToConsole = true;
			bool				writeToTrace = true;
			// Console and trace are on and debug is off unless configuration says otherwise.
			bool				writeToDebug = false;

			// Process the additional logging options...
			if ( configSettings[ "console" ] != null )
			{
				// XmlConvert accepts only "true", "false", "1" or "0" (surrounding whitespace
				// trimmed); any other text throws FormatException.
				writeToConsole = XmlConvert.ToBoolean( configSettings[ "console" ] );
			}

			if ( configSettings[ "trace" ] != null )
			{
				writeToTrace = XmlConvert.ToBoolean( configSettings[ "trace" ] );
			}

			if ( configSettings[ "debug" ] != null )
			{
				writeToDebug = XmlConvert.ToBoolean( configSettings[ "debug" ] );
			}

			// Nothing to do if no output is enabled...
			if ( !( writeToConsole || writeToTrace || writeToDebug ) )
			{
				// False here means no further processing is needed, not that processing failed.
				return false;
			}

			// Log the exception info...
			sb.Append( ex.ToString() );

			// Add additional information passed by the caller...
			foreach( string key in additionalInformation.Keys )
			{
				// A key added more than once yields one line per value, e.g. "user" with "a" and
				// "b" gives "   [user] = a" then "   [user] = b".
				foreach ( string value in additionalInformation.GetValues( key ) )
				{
					sb.AppendFormat( CultureInfo.CurrentCulture, "   [{0}] = {1}\r\n", key, value );
				}
			}

			// Each enabled output receives the same text.
			if ( writeToConsole )
			{
				Console.WriteLine( sb.ToString() );
			}

			if ( writeToTrace )
			{
				Trace.WriteLine( sb.ToString() );
			}

			if ( writeToDebug )
			{
				Debug.WriteLine( sb.ToString() );
			}

			return false;
		}

	}
}
