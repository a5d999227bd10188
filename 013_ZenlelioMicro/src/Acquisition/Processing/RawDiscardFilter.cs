namespace Zenlelio.Micro.Acquisition.Processing
{
    using System.Threading;

    using Zenlelio.Micro.Cameras.Primitives;
    using Zenlelio.Micro.Diagnostics;

    public class RawDiscardFilter : TransformProcessingFilterBase
    {
        private static ILog2 log = Log4NetWrapper.GetLogger(typeof(RawDiscardFilter));

		private bool isDiscarded;

		private int discardCount;
		private int imageCount;

        public RawDiscardFilter(string filterName)
            : base(filterName) 
        { 
        }

		public bool Discard { get { return isDiscarded; } }
		/// <summary>
		/// Setting the count also resets the counter, so the next item starts a new cycle.
		/// </summary>
		public int DiscardCount { get { return discardCount; } set { discardCount = value; imageCount = 0; } }

        protected override void Process(IProcessingItem dataItem, CancellationToken token)
        {
			token.ThrowIfCancellationRequested();

			if (!IsActive)
			{
				DeliverDownStream(dataItem);
				return;
			}

			Update();

			// With DiscardCount 3, items 1 and 2 give true and are dropped, item 3 gives false and
			// is delivered; a count of 0 or 1 delivers every item.
			if (isDiscarded = ++imageCount < discardCount)
				return;

			imageCount = 0;
			DeliverDownStream(dataItem);
        }
    }
}
