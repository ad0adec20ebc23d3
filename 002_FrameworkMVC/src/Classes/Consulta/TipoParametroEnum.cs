/*
 * Four parameter data types; String is 0 and therefore the default.
 */
using System;

namespace FrameworkMVC.Classes.Consulta
{
    public enum TipoParametroEnum
    {
        String, Integer, DateTime, Decimal
    }
}
