using System.Collections.Generic;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.UI.AuxiliarContentDialogs.ContentConcept;
using Xunit;

namespace TableroComercial.Tests.UIPickers
{
    /// <summary>
    /// The concept/warehouse picker states its choice for report headers.
    /// </summary>
    public class ContentConceptViewModelTests
    {
        [Fact]
        public void SelectFilter_JoinsTheSelectedNames()
        {
            // Only the second list counts toward the description; Devolución, in the first list,
            // does not appear in it.
            var picker = new ContentConceptViewModel(
                new List<Search> { new Search { Id = 3, Name = "Devolución" } },
                new List<Search> { new Search { Id = 1, Name = "Factura" }, new Search { Id = 2, Name = "Remisión" } },
                "Conceptos");

            Assert.Equal("Factura, Remisión", picker.SelectFilter.Description);
        }

        [Fact]
        public void SelectFilter_WithNothingSelected_SaysAll()
        {
            var picker = new ContentConceptViewModel(new List<Search> { new Search { Id = 1, Name = "Almacén 1" } }, new List<Search>(), "Almacenes");

            Assert.Equal("Todos los almacenes", picker.SelectFilter.Description);
        }
    }
}
