/*
 * Describes a product type by its required TypoProduc value, a name and a list of included type
 * ids.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Tablero_Comercial.Entities.Domain
{
    class TypeProduct
    {
        [Required]
        public TypoProduc TypoProduc { get; set; }

        public List<int> IdTypesIncludes { get; set; }

        public string Name { get; set; }
    }
}
