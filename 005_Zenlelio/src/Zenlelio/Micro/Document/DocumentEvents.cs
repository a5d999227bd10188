namespace Zenlelio.Micro.Document
{
    /// <summary>
    /// 处理文档打开事件的委托。
    /// </summary>
    public delegate void DocumentOpenedHandler(object sender, DocumentOpenedEventArgs e);
}
