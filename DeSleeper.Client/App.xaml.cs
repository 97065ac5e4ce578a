#region

using System.Windows;

#endregion

namespace DeSleeper.Client
{
	public partial class App : Application
	{
	}
}
