/*
 * Property types are numbered explicitly from 1 to 10, so the default value 0 matches no member.
 */
using System;

namespace FrameworkMVC.Classes
{
    public enum EnumTipoPropriedade
    {
        Boolean = 1,
        String = 2,
        Int = 3,
        Decimal = 4,
        Data = 5,
        Lista = 6,
        Relatorio = 7,
        Consulta = 8,
        ListaSelect = 9,
        ListaMultipla = 10
    }
}
