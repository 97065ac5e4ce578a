namespace DeSleeper.Library
{
	/// <summary>
	/// Provides a generic interface for event arguments that receive typed data.
	/// </summary>
	/// <typeparam name="T">Type of the data value.</typeparam>
	public interface IDataEventArgs<T>
	{
		/// <summary>
		/// Gets the data provided to the event as a typed value.
		/// </summary>
		T Data { get; }
	}
}
