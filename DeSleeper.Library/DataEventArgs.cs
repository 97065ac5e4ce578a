using System;

namespace DeSleeper.Library
{
	/// <summary>
	/// Event arguments that carry a typed payload.
	/// </summary>
	public class DataEventArgs<T> : EventArgs, IDataEventArgs<T>
	{
		public DataEventArgs(T data)
		{
			Data = data;
		}

		public T Data { get; private set; }
	}
}
