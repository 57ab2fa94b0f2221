using System.ComponentModel.Composition;
using Infragistics.Reports.Services.ServerSideProcessing;

namespace Infragistics.Reports.Engine
{
	/// <summary>
	/// Provides functionality for checking (with configured server) if an engine should cancel its progress.
	/// </summary>
	[EngineService(typeof(ICancellationManager))]
	class CancelationStatus : ICancellationManager, IEngineService
	{
		readonly IReportStorage storage;
		readonly IServiceModelConfiguration configuration;
		bool canceled;

		/// <summary>
		/// Initializes a new instance of the <see cref="CancelationStatus"/> class.
		/// </summary>
		/// <param name="serviceModel">The service model.</param>
		[ImportingConstructor]
		public CancelationStatus(IServiceModelManager serviceModel)
		{
			storage = serviceModel.GetService<IReportStorage, ICancellationManager>();
			configuration = serviceModel.GetService<IServiceModelConfiguration, ICancellationManager>();
		}

		public CancelationStatus(IReportStorage pStorage)
		{
			this.storage = pStorage;
		}

		/// <summary>
		/// Cancels this action in the way it is configured.
		/// In any case the <see cref="IsCanceled"/> will be true.
		/// </summary>
		public void Cancel() {
			// The local flag is set first, so IsCanceled reads true even when not processing on a
			// server.
			canceled = true;
			
			// Built over a storage alone (no configuration), the flag always goes to that storage.
			if (configuration == null || configuration.IsServerProcessing) {
				// On a server the cancellation is also written to shared storage under the
				// "CANCELED" key, where other instances reading that storage can see it.
				storage.TurnOn("CANCELED");
			}
		}

		/// <summary>
		/// Indicates whether the cancelation is turned on.
		/// </summary>
		public bool IsCanceled {
			get {
				// A local cancel answers without touching storage. Storage is only queried during
				// server processing, so a cancel recorded elsewhere is still seen.
				return canceled || ((configuration == null || configuration.IsServerProcessing) &&
					storage.IsTurnedOn("CANCELED"));
			}
		}
	}
}
