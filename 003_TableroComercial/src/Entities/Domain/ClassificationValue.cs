/*
 * One classification value with an id, code and description. Clone copies the three fields into a
 * new object, which is independent because strings are immutable.
 */
using System;

namespace Tablero_Comercial.Entities.Domain
{
    internal class ClassificationValue : ICloneable
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public object Clone()
        {
            return new ClassificationValue()
            {
                Id = Id,
                Code = Code,
                Description = Description
            };
        }
    }
}
