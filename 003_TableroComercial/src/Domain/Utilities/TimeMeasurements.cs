using System;
using System.Diagnostics;

namespace Tablero_Comercial.Domain.Utilities
{
    /// <summary>
    /// Measures a block: using (TimeMeasurements.From(...)) writes to the console how long the
    /// block took when it ends.
    /// </summary>
    static class TimeMeasurements
    {
        public static IDisposable From(Type type, string name, string description) => new Measurement($"{type.Name}.{name} {description}");

        private sealed class Measurement : IDisposable
        {
            private readonly Stopwatch stopwatch = Stopwatch.StartNew();
            private readonly string text;

            public Measurement(string text) => this.text = text;

            public void Dispose() => Console.WriteLine($"{text}: {stopwatch.ElapsedMilliseconds:N0} ms");
        }
    }
}
