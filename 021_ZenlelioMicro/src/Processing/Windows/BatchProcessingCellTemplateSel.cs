/*
 * Picks the cell template for a batch-processing row from its state. The state comes from an
 * IBatchProcessingItem's InfoSet or from a BatchProcessingResult value bound directly. States
 * without a case fall back to DefaultTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Processing.ViewModels;

namespace Zenlelio.Micro.Processing.Windows
{
    public class BatchProcessingCellTemplateSel : DataTemplateSelector
    {
        public DataTemplate OkTemplate { get; set; }

        public DataTemplate CanceledTemplate { get; set; }

        public DataTemplate RunningTemplate { get; set; }

        public DataTemplate FailedTemplate { get; set; }

        public DataTemplate DefaultTemplate { get; set; }

        public DataTemplate PausedTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Any other item, including null, keeps this Success default and therefore gets
            // OkTemplate, not DefaultTemplate.
            BatchProcessingResult state = BatchProcessingResult.Success;

            if (item is IBatchProcessingItem)
                state = (item as IBatchProcessingItem).InfoSet.State;

            if (item is BatchProcessingResult)
                state = (BatchProcessingResult)item;

            switch (state)
            {
                case BatchProcessingResult.Runnig:
                    return RunningTemplate;

                case BatchProcessingResult.Success:
                    return OkTemplate;

                case BatchProcessingResult.Cancelled:
                    return CanceledTemplate;

                case BatchProcessingResult.Failed:
                    return FailedTemplate;

                case BatchProcessingResult.Paused:
                    return PausedTemplate;

                default:
                    return DefaultTemplate;
            }
        }
    }
}
