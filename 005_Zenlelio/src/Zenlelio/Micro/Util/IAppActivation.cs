namespace Zenlelio.Micro.Util
{
    /// <summary>
    /// 应用程序激活接口.
    /// <remarks>
    /// 用于激活主程序窗口
    /// </remarks>
    /// </summary>
    public interface IAppActivation
    {
        /// <summary>
        /// 激活主程序窗口.
        /// </summary>
        void Activate();
    }
}
