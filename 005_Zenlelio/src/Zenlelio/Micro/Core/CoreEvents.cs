namespace Zenlelio.Micro.Core
{
    /// <summary>
    /// 用于处理请求数据上下文的事件委托。
    /// </summary>
	public delegate void RequestDataContextEventHandler(object sender, RequestDataContextEventArgs args);
}
