// Stand-in for the wizard framework of the absent application assembly: the arguments of the wizard-closed event.
using System;

namespace Zenlelio.Micro.Application.Wizards
{
    public class WizardClosedEventArgs : EventArgs
    {
        public WizardClosedEventArgs(WizardBase wizard, bool isCanceled)
        {
            this.Wizard = wizard;
            this.IsCanceled = isCanceled;
        }

        public WizardBase Wizard { get; private set; }

        public bool IsCanceled { get; private set; }
    }
}
