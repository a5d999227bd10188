/*
 * A disposable context entry with paired Initialize and Uninitialize calls.
 */
using System;


namespace Zenlelio.Micro.AcquisitionEngine
{
	public interface IContextEntry : IDisposable
	{
		void Initialize();

		void Uninitialize();
	}

}
