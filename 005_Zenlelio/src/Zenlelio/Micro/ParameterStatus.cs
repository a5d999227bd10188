namespace Zenlelio.Micro
{
    public enum ParameterStatus
    {
        /// <summary>
        /// Unknown is 0 and therefore the default status of an unset field.
        /// </summary>
        Unknown,
        Pending,
        Valid,
        SuperValid,
    }
}
