using System;
using System.Collections.Generic;

namespace DeSleeper.Library
{
	/// <summary>
	/// An exception whose message tells its whole cause: its own message followed by the message
	/// of each exception inside it, empty ones left out.
	/// </summary>
	public class SelfFlatteningException : Exception
	{
		public SelfFlatteningException(string message, Exception innerException) : base(message, innerException)
		{
		}

		public override string Message
		{
			get
			{
				var messages = new List<string>();

				// An inner SelfFlatteningException gives only its own message here, since its
				// causes follow in this same chain.
				for (var exception = (Exception)this; exception != null; exception = exception.InnerException)
				{
					var flattening = exception as SelfFlatteningException;
					var message = flattening != null ? flattening.ownMessage : exception.Message;

					if (!String.IsNullOrEmpty(message))
						messages.Add(message);
				}

				return String.Join(" ", messages);
			}
		}

		private string ownMessage
		{
			get { return base.Message; }
		}
	}
}
