/*
 * Base class holding a last-error message: derived classes reset it to empty, callers read or
 * overwrite it through LastError, and only subclasses can create it.
 */
using Zenlelio.Micro.Cameras;
using Zenlelio.Micro.Components.Mtb;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
	public class LastErrorSupport
	{
		private string lastError = string.Empty;

		/// <summary>
		/// prevent direct creation; only sub-classes may be created
		/// </summary>
		protected LastErrorSupport()
		{
		}

		public string LastError
		{
			get { return this.lastError; }

			set { this.lastError = value; }
		}

		protected void ResetLastError()
		{
			this.lastError = string.Empty;
		}
	}
}
