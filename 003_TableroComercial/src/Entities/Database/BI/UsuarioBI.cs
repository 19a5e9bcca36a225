/*
 * Holds a user's id, profile id and user name as plain settable properties.
 */
using Tablero_Comercial.Entities.Domain;
using System;

namespace Tablero_Comercial.Entities.Database.BI
{
    class UsuarioBI
    {
        public int IdUser { get; set; }
        public int IdProfile { get; set; }
        public String UserName { get; set; }
    }
}
