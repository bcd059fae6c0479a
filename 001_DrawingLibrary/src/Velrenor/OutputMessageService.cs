using System;
using System.Runtime.CompilerServices;

namespace Velrenor
{
	/// <summary>
	/// Provides delegates that can register to receive notification when a message is output
	/// </summary>
	public class OutputMessageService
	{
		public OutputMessageService()
		{
		}
		/// <summary>
		/// A single shared instance is created once per AppDomain.
		/// </summary>
		static OutputMessageService()
		{
			sharedInstance = new OutputMessageService();
		}

		internal static OutputMessageService sharedInstance;

		public static OutputMessageService Instance
		{
			get
			{
				return sharedInstance;
			}
		}

		/// <summary>
		/// A delgate prototype for handling an output message
		/// </summary>
		public delegate void OutputMessageHandler(string Text);

		internal OutputMessageHandler messageHandler;
		/// <summary>
		/// Event to register with to receive message notification
		/// </summary>
		public event OutputMessageHandler OutputMessageSent
		{
			// Synchronized accessors lock the instance, so listeners can be added or removed from
			// several threads.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				messageHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				messageHandler -= value;
			}
		}

		internal EventHandler focusHandler;
		/// <summary>
		/// Event to register with to receive focus request notification
		/// </summary>
		public event EventHandler RequestFocus
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				focusHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				focusHandler -= value;
			}
		}

		/// <summary>
		/// Send a message to the registered listeners
		/// </summary>
		/// <param name="Text">The Message to send</param>
		public void Send(string Text)
		{
			// The handler is read twice without a lock, so a listener removed between the check
			// and the call can race.
			if(messageHandler != null)
				messageHandler(Text);
		}

		/// <summary>
		/// Send a focus request notification
		/// </summary>
		public void Focus()
		{
			if(focusHandler != null)
				focusHandler(this, EventArgs.Empty);
		}
	}
}
