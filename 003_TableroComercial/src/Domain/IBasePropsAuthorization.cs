/*
 * Exposes a nullable map from int keys to bool flags, so PropsPermission may be null.
 */
using System.Collections.Generic;
#nullable enable
namespace Tablero_Comercial.Domain
{
    interface IBasePropsAuthorization
    {
        Dictionary<int, bool>? PropsPermission { get; set; }
    }
}
