/*
 * Validates a class name typed in an analysis wizard and reports each result to the bound
 * AnalysisClassDefault. The checks run in order: empty name, length over 36, then uniqueness
 * within the view model's ImageAnalysisSetting. The first failure returns its localized message.
 * Every outcome, pass or fail, also calls RaiseImageAnalysisSettingChanged with the matching flag.
 */
using System.Windows.Controls;
using System.Globalization;
using System.Text.RegularExpressions;
using Zenlelio.Micro.Analyzing.ViewModels;
using Zenlelio.Micro.Analyzing.Regions;

namespace Zenlelio.Micro.Analyzing.Controls
{
    //---------------------------------------------------------------------
    public class ValidPhaseNameRule : ValidationRule
    {
        #region private

        /// <summary>
        /// Set from binding or markup through ClassViewModel. It supplies the setting checked for
        /// uniqueness and receives the valid and invalid signals.
        /// </summary>
        private AnalysisClassDefault vm;

        #endregion private


        //---------------------------------------------------------------------
        public ValidPhaseNameRule()
        {
        }

        //---------------------------------------------------------------------
        public AnalysisClassDefault ClassViewModel
        {
            get
            {
                return vm;
            }
            set
            {
                vm = value;
            }
        }

        //---------------------------------------------------------------------
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string s = value.ToString();

            string expr1 = @"^\s+[_\w\d-()]+";
            Regex r1 = new Regex(expr1, RegexOptions.CultureInvariant);
            Match m1 = r1.Match(s);

            string expr2 = @"^[_\w\d-()]+\s+";
            Regex r2 = new Regex(expr2, RegexOptions.CultureInvariant);
            Match m2 = r2.Match(s);

            string expr3 = @"^\s+";
            Regex r3 = new Regex(expr3, RegexOptions.CultureInvariant);
            Match m3 = r3.Match(s);

            if (s.Length < 1)
                {
                ClassViewModel?.RaiseImageAnalysisSettingChanged(false);
                string text = Localizer.Instance.GetString("ImageAnalysisWizard_ErrorClassNameMinChar", defaultValue: "Enter too short!");
                return new ValidationResult(false, text);
                }

            // The limit is inclusive: a 36-character name passes this check and a 37-character
            // name fails.
            if (s.Length > 36)
                {
                ClassViewModel?.RaiseImageAnalysisSettingChanged(false);
                string text = Localizer.Instance.GetString("ImageAnalysisWizard_ErrorClassNameMaxChar", defaultValue: "Name too long!");
                return new ValidationResult(false, text);
                }

            // The uniqueness check is skipped when no view model is set. The
            // ImageAnalysisSettingHelper decides what counts as a duplicate.
            if (this.ClassViewModel != null
                &&
                ImageAnalysisSettingHelper.IsRegionClassNameUnique(this.ClassViewModel.ImageAnalysisSetting, s) == false
                )
                {
                ClassViewModel.RaiseImageAnalysisSettingChanged(false);
                string text = Localizer.Instance.GetString("ImageAnalysisWizard_ErrorClassNameUnique", defaultValue: "Name must be unique!");
                return new ValidationResult(false, text);
                }

            ClassViewModel?.RaiseImageAnalysisSettingChanged(true);

            return new ValidationResult(true, null);
        }
    }
}
