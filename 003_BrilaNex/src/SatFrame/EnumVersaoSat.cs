/*
 * Identifies which SAT version applies: Versao006 or Versao007.
 */
namespace BrilaNex.SatFrame
{
    public enum EnumVersaoSat
    {
        Versao006,
        Versao007
    }
}
