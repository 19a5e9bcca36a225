/*
 * Wraps the movement P/Invoke calls so that nonzero SDK status codes become exceptions carrying
 * General.RError's message.
 */
using TelneLin.SDKCom.Estructuras;
using System;

namespace TelneLin.SDKCom.Repositorio
{
    public class MovimientoRepositorio
{
    /// <summary>
    /// Crear movimiento en documento
    /// </summary>
    public int CrearMovimiento(int idDocumento, tMovimiento movimiento)
    {
        int iIdMovimiento = 0;
        // iIdMovimiento starts at 0 and, on success, the SDK fills it through ref with the new
        // movement's id.
        int x = Movimientos.FAltaMovimiento(idDocumento, ref iIdMovimiento, ref movimiento);
        if (x != 0)
        {
            throw new Exception(string.Format("Error al crear movimiento: {0}", General.RError(x)));
        }

        return iIdMovimiento;
    }

    public void ActualizarCampoMovimiento(int aIdMovimiento, string aCampo, string aValor)
    {
        // Each step runs only when the previous one returned 0. x therefore ends up holding the
        // first nonzero status, or 0 after a successful save.
        int x = Movimientos.FBuscarIdMovimiento(aIdMovimiento);
        if (x == 0)
        {
            x = Movimientos.FEditarMovimiento();
            if (x == 0)
            {
                x = Movimientos.FSetDatoMovimiento(aCampo, aValor);
                if (x == 0)
                {
                    x = Movimientos.FGuardaMovimiento();
                }
            }
        }
        if (x != 0)
        {
            throw new Exception(string.Format("Error al actualizar la nota de venta: {0}", General.RError(x)));
        }
    }
}
}
