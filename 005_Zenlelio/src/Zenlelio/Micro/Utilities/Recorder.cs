using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Utilities
{
	/// <summary>
	/// Singleton class for the RecordedActions via the<see cref="IRecorderService"/>.
	/// </summary>
	public class Recorder
	{
		private static Recorder instance;
		/// <summary>
		/// Gets the only instance of this singleton.
		/// </summary>
		public static Recorder Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new Recorder();
					instance.TryGetService();
				}
				return instance;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is locked which means that no actions are recorded.
		/// </summary>
		/// <value><c>true</c> if this instance is locked; otherwise, <c>false</c> (the default).</value>
		public bool IsLocked { get; set; }

		/// <summary>
		/// Gets if the root service is recording actions.
		/// </summary>
		public bool IsRecording
		{
			get { return this.recorderService != null && this.recorderService.IsRecording; }
		}

		/// <summary>
		/// Tries to record an action via the service.
		/// </summary>
		public void TryRecordAction(RecordedAction action)
		{
			if (this.TryGetService() == false)
				return;

			if (this.IsLocked)
				return;

			if (this.recorderService.IsRecording)
			{
				this.recorderService.RecordAction(action);
			}
		}

		bool TryGetService()
		{
			if (this.recorderService == null)
			{
				this.recorderService = ApplicationServiceProvider.Instance.GetService<IRecorderService>();
			}
			if (recorderService != null)
				return true;
			return false;
		}
		IRecorderService recorderService;
	}
}
