/*
 * Holds one stored preference row that links a user id, a preference id and a report id to a text
 * Value, with no conversion of its own.
 */
using System;
using Tablero_Comercial.Core;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Entities.Database
{
    class PreferenciasValue
    {
        public Int32 IdSQL { get; set; }

        public int IdUser { get; set; }

        public int IdPreference { get; set; }

        public int IdReport { get; set; }

        public string Value { get; set; }
    }
}
