namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// Min is 0 and therefore the default operation of an unset field.
    /// </summary>
    public enum DataTableOperationType
	{

		/// <summary>
		/// Min
		/// </summary>
		Min,
		/// <summary>
		/// Max
		/// </summary>
		Max,
		/// <summary>
		/// First
		/// </summary>
		First,
		/// <summary>
		/// Last
		/// </summary>
		Last,
		/// <summary>
		/// Mean
		/// </summary>
		Mean,
		/// <summary>
		/// Standard deviation.
		/// </summary>
		StDev,
		/// <summary>
		/// Sum
		/// </summary>
		Sum
	}
}
