/*
 * Holds one profile permission row and converts it into a Permission, choosing the permission's
 * kind from the Tipo text.
 */
using System;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Entities.Database
{
    class PermisosBI
    {
        public int IdPerfil { get; set; }

        public int IdProceso { get; set; }

        public String Descripcion { get; set; }
        public Boolean Acceso { get; set; }

        public string Tipo { get; set; }

        public Permission ToDomain()
        {
            // Only the exact, case-sensitive text "R" gives Reportes. "r", an empty string or any
            // other value gives Preferencias, and a null Tipo throws before any Permission is
            // built.
            Permission.TypePermission type = Tipo.Equals("R") ? Permission.TypePermission.Reportes : Permission.TypePermission.Preferencias;
            return new Permission()
            {
                IdProceso = IdProceso,
                Description = Descripcion,
                Acceso = Acceso,
                Type = type
            };
        }
    }
}
