using System.Collections.Generic;
using System.Linq;
using Tablero_Comercial.Entities.Domain;
using Xunit;

namespace TableroComercial.Tests.Tablero
{
    /// <summary>The classifier filter the ABC reports build from UseClassifiers' six slots.</summary>
    public class ClassifierTests
    {
        [Fact]
        public void ClassifierFilterTakesSelectedOrRemainingValuesPerSlot()
        {
            var red = new ClassificationValue { Id = 3, Code = "R", Description = "Rojo" };
            var blue = new ClassificationValue { Id = 4, Code = "A", Description = "Azul" };
            var slots = new[]
            {
                new Classifier { ValuesSelect = new List<ClassificationValue> { red }, ValuesNotSelect = new List<ClassificationValue> { blue } },
                new Classifier(),
            };

            var selected = Classification.ConvertToListArrayFromArrayClassfier(slots, true, addEmptyString: true);

            Assert.Equal(new[] { 3, 0 }, selected[0].Select(v => v.Id));   // records without a value pass too
            Assert.Empty(selected[1]);                                    // an empty slot stays empty
            Assert.Single(slots[0].ValuesSelect);                         // the classifier itself is untouched
            Assert.Equal(new[] { 4 }, Classification.ConvertToListArrayFromArrayClassfier(slots, false)[0].Select(v => v.Id));
            Assert.Null(Classification.ConvertToListArrayFromArrayClassfier(null));
        }
    }
}
