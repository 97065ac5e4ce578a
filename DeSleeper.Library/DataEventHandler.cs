/*
 * Declares a generic event handler signature taking a sender and DataEventArgs<T>.
 */
namespace DeSleeper.Library
{
	public delegate void DataEventHandler<T>(object sender, DataEventArgs<T> args);
}
