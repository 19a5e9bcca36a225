/*
 * Checks that ViewModelCommandAsync disables itself while its task runs and becomes executable
 * again once the task faults. A custom synchronization context, installed for the test, runs each
 * posted callback inline and records what it throws. The test polls that record before checking
 * CanExecute, and the previous context is restored in finally.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Tablero_Comercial.Core.Commands;
using Xunit;

namespace TableroComercial.Tests.Tablero
{
    /// <summary>The asynchronous command every report's Calculate and Export buttons run through.</summary>
    public class CommandTests
    {
        /// <summary>Runs posted work at once and keeps what it throws, as the UI thread would show it.</summary>
        class InlineContext : SynchronizationContext
        {
            public readonly List<Exception> Thrown = new List<Exception>();

            public override void Post(SendOrPostCallback d, object state)
            {
                // The recorded exceptions are what the test polls to learn that the failure has
                // reached the context.
                try { d(state); }
                catch (Exception ex) { Thrown.Add(ex); }
            }
        }

        [Fact]
        public void FailedRunEnablesTheCommandAgain()
        {
            var previous = SynchronizationContext.Current;
            var context = new InlineContext();
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                var run = new TaskCompletionSource<bool>();
                var command = new ViewModelCommandAsync(_ => run.Task);

                command.Execute(null);
                Assert.False(command.CanExecute(null));
                run.SetException(new InvalidOperationException("sin conexión"));

                // Waits up to two seconds for the fault to be posted, since the continuation may
                // run on another thread.
                Assert.True(SpinWait.SpinUntil(() => context.Thrown.Count > 0, 2000));
                Assert.True(command.CanExecute(null));
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }
    }
}
