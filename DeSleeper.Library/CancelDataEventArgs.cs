using System.ComponentModel;

namespace DeSleeper.Library
{
	/// <summary>
	/// Event arguments that carry a typed payload and let a subscriber cancel the operation.
	/// </summary>
	public class CancelDataEventArgs<T> : CancelEventArgs, IDataEventArgs<T>
	{
		public CancelDataEventArgs(T data, bool cancel) : base(cancel)
		{
			Data = data;
		}

		public T Data { get; private set; }
	}
}
