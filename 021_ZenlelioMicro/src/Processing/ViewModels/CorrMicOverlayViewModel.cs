/*
 * Presents an Overlay function through an AlignViewModel built for its Align, whose parameter and
 * input view models replace this view model's own. Values set on the align inputs are copied to
 * the overlay's inputs at the same index. The setup is rebuilt whenever the function is replaced
 * by a different overlay.
 */
using System;
using System.Linq;
using Zenlelio.Micro.Reflection;


namespace Zenlelio.Micro.Processing.ViewModels
{
	[DataContextEntry("CorrMicOverlayViewModel")]
	public sealed class CorrMicOverlayViewModel : FunctionViewModel, IGetFunction
	{
		private AlignViewModel alignViewModel;

		private Overlay overlay;


		public CorrMicOverlayViewModel(Overlay overlay)
            : base(overlay, false)
		{
			if (overlay == null)
			{
				throw new ArgumentNullException("overlay");
			}

            Reset(overlay);
            // Rebuilds only when the function differs from the overlay already set up.
            this.FunctionChanged += (s, e) => { if (this.Function != this.overlay) { this.Reset(this.Function as Overlay); } };
		}

		private void Reset(Overlay newOverlay)
		{
			this.Reset();

			if (newOverlay != null)
			{
				this.overlay = newOverlay;

				this.alignViewModel = new AlignViewModel(newOverlay.Align);
				this.ParameterViewModel = this.alignViewModel.ParameterViewModel;

                // Captured before InputViewModel is replaced, since afterwards it lists the align
                // inputs.
                var overlayInputs = ((FunctionInputViewModel)this.InputViewModel).Inputs.ToArray();
				this.InputViewModel = this.alignViewModel.InputViewModel;
                var alignInputs = ((FunctionInputViewModel)this.InputViewModel).Inputs.ToArray();
                for (int i = 0; i < alignInputs.Length; ++i)
                {
                    // A per-iteration copy, so each handler forwards its own index.
                    var index = i;
                    alignInputs[i].ValueChanged += (s, e) =>
                                                       {
                                                           // Handlers from an earlier align view model stop
                                                           // forwarding once a reset replaces InputViewModel.
                                                           if (this.InputViewModel == this.alignViewModel.InputViewModel)
                                                           {
                                                               overlayInputs[index].Value = alignInputs[index].Value;
                                                           }
                                                       };
                } 
                
				this.OnPropertyChanged("AlignViewModel");
			}
		}

		public CorrMicOverlayViewModel()
			: this(new Overlay())
		{
		}

		public AlignViewModel AlignViewModel
		{
			get
			{
				return this.alignViewModel;
			}
		}

		public FunctionBase GetFunction()
		{
			return this.Function ?? this.overlay;
		}
	}
}
