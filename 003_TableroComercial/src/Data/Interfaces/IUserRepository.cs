/*
 * Checks a NetworkCredential synchronously and returns a bool; through ref it can also write back
 * ErrorMessage.
 */
using System.Net;

namespace Tablero_Comercial.Data.Interfaces
{
    interface IUserRepository
    {
        bool AuthenticateUser(NetworkCredential credential, ref string ErrorMessage);
    }
}
