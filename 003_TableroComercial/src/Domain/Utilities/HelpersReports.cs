using System;
using System.Threading.Tasks;
using Tablero_Comercial.UI.Components.ProgressBarWithDescriptionLabel;

namespace Tablero_Comercial.Domain.Utilities
{
    static class HelpersReports
    {
        /// <summary>
        /// Advances the bar by the percent given (0 only changes the text) and shows the step;
        /// the bar stops at 100%.
        /// </summary>
        public static Task UpdateProgressBarAsync(double percentIncrement, ProgressBarWithDescriptionLabelViewModel progress, string description)
        {
            progress.DescriptionLabelProgress = description;
            progress.ValueProgress = Math.Min(1, progress.ValueProgress + percentIncrement / 100);
            return Task.CompletedTask;
        }
    }
}
