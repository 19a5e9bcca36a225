using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.UI.Config.Preference.Tabs;
using Xunit;

namespace TableroComercial.Tests.Tablero
{
    /// <summary>The indicators tab loading its classifier names while the UI thread that builds it waits.</summary>
    public class PreferenceTabsTests
    {
        /// <summary>Names as the database gives them, after a round trip.</summary>
        class ClassifierNames : IClassificationRepository
        {
            public async Task<string> GetNameClassification(int Id) { await Task.Delay(1); return $"Clasificación {Id}"; }
            public Task<List<ClassificationValue>> GetValuesClasification(int Id) => Task.FromResult(new List<ClassificationValue>());
        }

        /// <summary>A UI thread busy in the constructor: what is posted to it does not run meanwhile.</summary>
        class BlockedUiThread : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) { }
        }

        [Fact]
        public void ClassifierNamesLoadWhileTheUiThreadWaits()
        {
            // The repository (SQL Server) is swapped in before the loading that the constructor runs.
            var tab = (TabIndicatorsViewModel)FormatterServices.GetUninitializedObject(typeof(TabIndicatorsViewModel));
            typeof(TabIndicatorsViewModel).GetField("_classificationRepository", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(tab, new ClassifierNames());
            var load = typeof(TabIndicatorsViewModel).GetMethod("LoadInitialsResources", BindingFlags.NonPublic | BindingFlags.Instance);
            var ui = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new BlockedUiThread());
                load.Invoke(tab, null);
            }) { IsBackground = true };

            ui.Start();

            Assert.True(ui.Join(TimeSpan.FromSeconds(20)), "the constructor never ends");
            Assert.Equal(Enumerable.Range(25, 6).Select(id => $"Clasificación {id}"), tab.ListOfClassifier.Select(c => c.Description));
        }
    }
}
