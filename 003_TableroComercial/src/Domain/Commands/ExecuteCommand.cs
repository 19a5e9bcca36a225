using System;
using System.Threading.Tasks;
using System.Windows;
using Tablero_Comercial.UI.Components.MessageWait;

namespace Tablero_Comercial.Domain.Commands
{
    /// <summary>
    /// Runs work behind a wait message.
    /// </summary>
    internal static class ExecuteCommand
    {
        /// <summary>
        /// Shows messageWait, awaits the function and hides the message again, also when the
        /// function throws; returns the function's result.
        /// </summary>
        public static async Task<TResult> ExecuteFuncAsyncWithMessageWaitAsync<TResult>(Func<Task<TResult>> function, string messageWait, MessageWaitViewModel messageWaitViewModel)
        {
            messageWaitViewModel.Message = messageWait;
            messageWaitViewModel.VisibilityMessage = Visibility.Visible;
            try
            {
                return await function();
            }
            finally
            {
                messageWaitViewModel.VisibilityMessage = Visibility.Collapsed;
                messageWaitViewModel.Message = string.Empty;
            }
        }
    }
}
