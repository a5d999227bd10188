namespace Zenlelio.Micro.App
{
    /// <summary>
    /// 定义属性的值是否已更改的处理程序.
    /// </summary>
    /// <param name="sender">事件的发送方</param>
    /// <param name="e">事件数据</param>
    public delegate void ValueChangedHandler(
                                              object sender,
                                              ValueChangedArgs e );
}
