/*
 * Serves as a bindable data object with three settable values and one command. Each property
 * setter stores its value and then raises PropertyChanged with that property's name. The command
 * is created the first time MyCommand is read, and executing it calls back into DoMyCommand, which
 * shows a message box.
 */
using System;
using Zenlelio.Micro.App;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows;

namespace Zenlelio.Micro.Controls
{
    [ZisDataContextEntry("SampleControlViewModel")]
    public class SampleControlViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Forwards Execute to the owning view model's DoMyCommand and reports every parameter as
        /// executable, whatever is passed.
        /// </summary>
        public class MyCommandImpl : ICommand
        {
            SampleControlViewModel owner;
            public MyCommandImpl(SampleControlViewModel owner)
            {
                this.owner = owner;
            }

            #region ICommand Members

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public event EventHandler CanExecuteChanged;

            public void Execute(object parameter)
            {
                owner.DoMyCommand();
            }

            #endregion
            /// <summary>
            /// Raises CanExecuteChanged so bound controls query CanExecute again; with no
            /// subscribers it does nothing.
            /// </summary>
            public void OnExecuteChanged()
            {
                if (CanExecuteChanged != null)
                {
                    CanExecuteChanged(this, new EventArgs());
                }
            }
        }

        ICommand myCommand;

        /// <summary>
        /// Created lazily on first read and kept afterwards; if it is set to null, the next read
        /// creates a fresh MyCommandImpl bound to this view model.
        /// </summary>
        public ICommand MyCommand
        {
            get
            {
                if (myCommand == null)
                {
                    myCommand = new MyCommandImpl(this);
                }
                return myCommand;
            }
            set { myCommand = value; }
        }

        /// <summary>
        /// Initial values that bindings see before any setter has run.
        /// </summary>
        string myStringValue = "zwei";
        double myDoubleValue = 30.0;
        double myListValue = 2.0;

        public SampleControlViewModel()
        {
		
		}
        public string MyStringValue
        {
            get
            {
                return myStringValue;
            }
            set
            {
                // The notification is raised even when the new value equals the old one, so bound
                // targets update on every assignment.
                myStringValue = value;
                FirePropertyChanged("MyStringValue");
            }
        }
        public double MyDoubleValue
        {
            get
            {
                return myDoubleValue;
            }
            set
            {
                myDoubleValue = value;
                FirePropertyChanged("MyDoubleValue");
            }
        }

        public double MyListValue
        {
            get
            {
                return myListValue;
            }
            set
            {
                myListValue = value;
                FirePropertyChanged("MyListValue");
            }
        }


        public void DoMyCommand()
        {
            MessageBox.Show("DoMyCommand");
        }

        private void FirePropertyChanged(string name)
        {
            // Copying the handler to a local means the null check and the call use the same
            // delegate, even if a subscriber is removed in between.
            var e = PropertyChanged;
            if (e != null)
                e(this, new PropertyChangedEventArgs(name));
        }
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
