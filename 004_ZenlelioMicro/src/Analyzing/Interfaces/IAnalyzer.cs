using Zenlelio.Micro.Analyzing.Apl;


namespace Zenlelio.Micro.Analyzing.Interfaces
{
	/// <summary>
	/// Interface for analyzer.
	/// </summary>
	interface IAnalyzer
	{
		/// <summary>
		/// Initialize this analyzer.
		/// </summary>
		void Initialize();
		/// <summary>
		/// Executes the given analyzing parameter.
		/// </summary>
		/// 
		/// <param name="analyzingParameter"> The analyzing parameter. </param>
		void Execute(Analyzer2dParameter analyzingParameter);
	}
}
