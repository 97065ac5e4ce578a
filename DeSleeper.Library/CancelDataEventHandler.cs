/*
 * Declares a generic event handler signature taking a sender and CancelDataEventArgs<T>.
 */
namespace DeSleeper.Library
{
	public delegate void CancelDataEventHandler<T>(object sender, CancelDataEventArgs<T> args);
}
