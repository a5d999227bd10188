/*
 * Wizard step adding nothing to its base; the constructor forwards wizard, control type and title
 * unchanged.
 */
using Zenlelio.Micro.Application.Wizards;
using System;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    public class BertrandLensStep : WizardStepBase
    {
        public BertrandLensStep(WizardBase parentWizard, Type control, string title)
            : base(parentWizard, control, title)
        {
        }
    }
}
