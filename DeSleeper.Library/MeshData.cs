using System.Threading;

namespace DeSleeper.Library
{
	/// <summary>
	/// The wake-up requests of one cloud account. Each request is offered to ProcessingRequest
	/// cancelled, and is passed to ProcessRequest only if no handler left it cancelled.
	/// </summary>
	public class MeshData
	{
		const int _pollInterval = 1000;

		private readonly CloudAccount _account;

		public event CancelDataEventHandler<WakeUpRequest> ProcessingRequest;

		public event DataEventHandler<WakeUpRequest> ProcessRequest;

		private MeshData(CloudAccount account)
		{
			_account = account;
		}

		public static MeshData GetFromCloud(CloudSettings settings)
		{
			return new MeshData(new CloudAccount(settings.UserID));
		}

		/// <summary>
		/// Takes the account's pending requests from now on, on a background thread.
		/// </summary>
		public void RegisterWithLiveMesh()
		{
			var thread = new Thread(delegate()
			{
				while (true)
				{
					foreach (var request in _account.TakeRequests())
					{
						process(request);
					}
					Thread.Sleep(_pollInterval);
				}
			});
			thread.IsBackground = true;
			thread.Start();
		}

		private void process(WakeUpRequest request)
		{
			var processingArgs = new CancelDataEventArgs<WakeUpRequest>(request, true);
			var processing = ProcessingRequest;
			if (processing != null)
			{
				processing(this, processingArgs);
			}
			if (processingArgs.Cancel)
			{
				return;
			}

			var processRequest = ProcessRequest;
			if (processRequest != null)
			{
				processRequest(this, new DataEventArgs<WakeUpRequest>(request));
			}
		}
	}
}
