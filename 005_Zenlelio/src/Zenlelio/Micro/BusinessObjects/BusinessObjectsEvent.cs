namespace Zenlelio.Micro.BusinessObjects
{
    /// <summary>
    /// 实验项目数据结构发生改变时会触发该事件委托
    /// </summary>
	public delegate void ExperimentItemEventHandler (object sender, ExperimentItemEventArgs args );
}
