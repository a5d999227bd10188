/*
 * Base for view models that tells bound controls which property changed, through
 * INotifyPropertyChanged.
 */
using System.ComponentModel;

namespace CyriTix.ViewModels {
	public abstract class LightweightViewModelBase : INotifyPropertyChanged {
		protected LightweightViewModelBase() {
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName) {
			// Copies the handler first, so an unsubscribe between the null check and the call
			// cannot leave it null.
			PropertyChangedEventHandler propertyChanged = PropertyChanged;
			if(propertyChanged != null) {
				propertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
