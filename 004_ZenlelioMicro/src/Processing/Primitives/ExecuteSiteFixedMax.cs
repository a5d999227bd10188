namespace Zenlelio.Micro.Processing.Primitives
{
    using Zenlelio.Micro;

    /// <summary>
    /// Progress decorator the affine filters put around their site: progress is reported against
    /// a fixed maximum (the stages they counted in advance, decimation passes included); a value
    /// beyond it is not passed on, so the progress never goes over 100%.
    /// </summary>
    internal class ExecuteSiteFixedMax : IFunctionExecuteSite
    {
        private readonly IFunctionExecuteSite site;
        private readonly double maximum;

        public ExecuteSiteFixedMax(IFunctionExecuteSite site, double maximum)
        {
            this.site = site;
            this.maximum = maximum;
        }

        public bool CancellationPending
        {
            get { return this.site != null && this.site.CancellationPending; }
        }

        public void SetProgress(double current, double maximum, string message)
        {
            if (this.site != null && current <= this.maximum)
            {
                this.site.SetProgress(current, this.maximum, message);
            }
        }

        public void Cancel()
        {
            if (this.site != null)
            {
                this.site.Cancel();
            }
        }
    }
}
