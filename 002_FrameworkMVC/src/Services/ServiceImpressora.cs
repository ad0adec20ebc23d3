/*
 * Builds the control strings sent to a printer for each ECpp and ELpp value, for ejecting and for
 * page breaks, chosen by printer model. Each method first fills its candidate strings in a switch
 * on the model, then returns one of them. ModoGrafico leaves every string empty, and an undefined
 * model value throws ArgumentOutOfRangeException. Each character is made by parsing a hex string
 * with Convert.ToInt32(s, 16) and converting the number to a char, so "1B" gives 27. The service
 * keeps no state.
 */
using System;
using System.Globalization;

namespace FrameworkMVC.Services
{
    public class ServiceImpressora
    {
        /// <summary>
        /// All four candidates are filled before the second switch picks one. An undefined model
        /// therefore throws even when cpp is valid, while an ECpp value outside the four cases
        /// returns an empty string instead of throwing.
        /// </summary>
        public string GetComandoCpp(EModeloImpressora modeloImpressora, ECpp cpp)
        {
            // These empty defaults are what ModoGrafico returns, since its case assigns nothing.
            string cpp10 = string.Empty;
            string cpp12 = string.Empty;
            string cpp17 = string.Empty;
            string cpp20 = string.Empty;

            switch (modeloImpressora)
            {
                case EModeloImpressora.Epson:
                    // Each Epson string is three characters. cpp10 and cpp17 differ only in the
                    // first character, as do cpp12 and cpp20. cpp10 and cpp12 differ only in the
                    // last character.
                    cpp10 = Convert.ToChar(Convert.ToInt32("12", 16)).ToString(CultureInfo.InvariantCulture) + Convert.ToChar(Convert.ToInt32("1B", 16)).ToString(CultureInfo.InvariantCulture) + Convert.ToChar(Convert.ToInt32("50", 16)).ToString(CultureInfo.InvariantCulture);
                    cpp12 = Convert.ToChar(Convert.ToInt32("12", 16)).ToString(CultureInfo.InvariantCulture) + Convert.ToChar(Convert.ToInt32("1B", 16)).ToString(CultureInfo.InvariantCulture) + Convert.ToChar(Convert.ToInt32("4D", 16)).ToString(CultureInfo.InvariantCulture);
                    cpp17 = Convert.ToChar(Convert.ToInt32("0F", 16)).ToString(CultureInfo.InvariantCulture) + Convert.ToChar(Convert.ToInt32("1B", 16)).ToString(CultureInfo.InvariantCulture) + Convert.ToChar(Convert.ToInt32("50", 16)).ToString(CultureInfo.InvariantCulture);
                    cpp20 = Convert.ToChar(Convert.ToInt32("0F", 16)).ToString(CultureInfo.InvariantCulture) + Convert.ToChar(Convert.ToInt32("1B", 16)).ToString(CultureInfo.InvariantCulture) + Convert.ToChar(Convert.ToInt32("4D", 16)).ToString(CultureInfo.InvariantCulture);
                    break;
                case EModeloImpressora.Emilia:
                    // Emilia's strings differ in length: cpp10, cpp12 and cpp20 are two characters
                    // each, and cpp17 is three.
                    cpp10 = Convert.ToChar(Convert.ToInt32("1B", 16)).ToString(CultureInfo.InvariantCulture) + Convert.ToChar(Convert.ToInt32("50", 16)).ToString(CultureInfo.InvariantCulture);
                    cpp12 = Convert.ToChar(Convert.ToInt32("1E", 16)).ToString(CultureInfo.InvariantCulture) + Convert.ToChar(Convert.ToInt32("32", 16)).ToString(CultureInfo.InvariantCulture);
                    // Begins with the character of code 0 parsed from "00". A .NET string holds it
                    // like any other character, so the result is three characters long. Code that
                    // reads the string as null-terminated would see it as empty.
                    cpp17 = Convert.ToChar(Convert.ToInt32("00", 16)).ToString(CultureInfo.InvariantCulture) + Convert.ToChar(Convert.ToInt32("1E", 16)).ToString(CultureInfo.InvariantCulture) + Convert.ToChar(Convert.ToInt32("34", 16)).ToString(CultureInfo.InvariantCulture);
                    cpp20 = Convert.ToChar(Convert.ToInt32("1E", 16)).ToString(CultureInfo.InvariantCulture) + Convert.ToChar(Convert.ToInt32("35", 16)).ToString(CultureInfo.InvariantCulture);
                    break;
                case EModeloImpressora.HpInkjet:
                    // After the single character from "1B", the rest is literal text. This branch
                    // matches HpLaserJet except for cpp17, which is "(s16.67H" here and "(s17H"
                    // there.
                    cpp10 = Convert.ToChar(Convert.ToInt32("1B", 16)).ToString(CultureInfo.InvariantCulture) + "(s10H";
                    cpp12 = Convert.ToChar(Convert.ToInt32("1B", 16)).ToString(CultureInfo.InvariantCulture) + "(s12H";
                    cpp17 = Convert.ToChar(Convert.ToInt32("1B", 16)).ToString(CultureInfo.InvariantCulture) + "(s16.67H";
                    cpp20 = Convert.ToChar(Convert.ToInt32("1B", 16)).ToString(CultureInfo.InvariantCulture) + "(s20H";
                    break;
                case EModeloImpressora.HpLaserJet:
                    cpp10 = Convert.ToChar(Convert.ToInt32("1B", 16)).ToString(CultureInfo.InvariantCulture) + "(s10H";
                    cpp12 = Convert.ToChar(Convert.ToInt32("1B", 16)).ToString(CultureInfo.InvariantCulture) + "(s12H";
                    cpp17 = Convert.ToChar(Convert.ToInt32("1B", 16)).ToString(CultureInfo.InvariantCulture) + "(s17H";
                    cpp20 = Convert.ToChar(Convert.ToInt32("1B", 16)).ToString(CultureInfo.InvariantCulture) + "(s20H";
                    break;
                case EModeloImpressora.Bematech:
                    cpp10 = Convert.ToChar(Convert.ToInt32("12", 16)).ToString(CultureInfo.InvariantCulture) + Convert.ToChar(Convert.ToInt32("1B", 16)).ToString(CultureInfo.InvariantCulture) + Convert.ToChar(Convert.ToInt32("50", 16)).ToString(CultureInfo.InvariantCulture);
                    // Convert.ToInt32("1", 16) accepts a single hex digit and yields 1, so this
                    // string ends with the character of code 1. Bematech's cpp10 and cpp17 equal
                    // Epson's, but this cpp12 uses a different order and cpp20 has only two
                    // characters.
                    cpp12 = Convert.ToChar(Convert.ToInt32("1B", 16)).ToString(CultureInfo.InvariantCulture) + Convert.ToChar(Convert.ToInt32("4D", 16)).ToString(CultureInfo.InvariantCulture) + Convert.ToChar(Convert.ToInt32("1", 16)).ToString(CultureInfo.InvariantCulture);
                    cpp17 = Convert.ToChar(Convert.ToInt32("0F", 16)).ToString(CultureInfo.InvariantCulture) + Convert.ToChar(Convert.ToInt32("1B", 16)).ToString(CultureInfo.InvariantCulture) + Convert.ToChar(Convert.ToInt32("50", 16)).ToString(CultureInfo.InvariantCulture);
                    cpp20 = Convert.ToChar(Convert.ToInt32("1B", 16)).ToString(CultureInfo.InvariantCulture) + Convert.ToChar(Convert.ToInt32("0F", 16)).ToString(CultureInfo.InvariantCulture);
                    break;
                // ModoGrafico is a valid choice that yields empty strings, unlike an undefined
                // enum value, which reaches default and throws.
                case EModeloImpressora.ModoGrafico:
                    break;
                default:
                    throw new ArgumentOutOfRangeException("modeloImpressora");
            }

            switch (cpp)
            {
                case ECpp.Cpp10:
                    return cpp10;
                case ECpp.Cpp12:
                    return cpp12;
                case ECpp.Cpp17:
                    return cpp17;
                case ECpp.Cpp20:
                    return cpp20;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Follows the same two-step pattern as GetComandoCpp. An undefined model throws,
        /// ModoGrafico gives empty strings, and an ELpp value other than Lpp6 or Lpp8 returns an
        /// empty string.
        /// </summary>
        public string GetComandoLpp(EModeloImpressora modeloImpressora, ELpp eLpp)
        {
            string lpp6 = string.Empty;
            string lpp8 = string.Empty;

            switch (modeloImpressora)
            {
                // Epson, Emilia and Bematech share one pair of two-character strings.
                case EModeloImpressora.Epson:
                case EModeloImpressora.Emilia:
                case EModeloImpressora.Bematech:
                    lpp6 = Convert.ToChar(Convert.ToInt32("1B", 16)).ToString(CultureInfo.InvariantCulture) + Convert.ToChar(Convert.ToInt32("32", 16)).ToString(CultureInfo.InvariantCulture);
                    lpp8 = Convert.ToChar(Convert.ToInt32("1B", 16)).ToString(CultureInfo.InvariantCulture) + Convert.ToChar(Convert.ToInt32("30", 16)).ToString(CultureInfo.InvariantCulture);
                    break;
                case EModeloImpressora.HpInkjet:
                    // Appends the literal text "32" and "30", two digit characters each, instead
                    // of the single characters with hex codes 32 and 30 used in the shared branch.
                    // These strings are therefore three characters long.
                    lpp6 = Convert.ToChar(Convert.ToInt32("1B", 16)).ToString(CultureInfo.InvariantCulture) + "32";
                    lpp8 = Convert.ToChar(Convert.ToInt32("1B", 16)).ToString(CultureInfo.InvariantCulture) + "30";
                    break;
                case EModeloImpressora.HpLaserJet:
                    // HpLaserJet uses a different literal suffix after the same leading character,
                    // giving five-character strings.
                    lpp6 = Convert.ToChar(Convert.ToInt32("1B", 16)).ToString(CultureInfo.InvariantCulture) + "&l6D";
                    lpp8 = Convert.ToChar(Convert.ToInt32("1B", 16)).ToString(CultureInfo.InvariantCulture) + "&l8D";
                    break;
                case EModeloImpressora.ModoGrafico:
                    break;
                default:
                    throw new ArgumentOutOfRangeException("modeloImpressora");
            }

            switch (eLpp)
            {
                case ELpp.Lpp6:
                    return lpp6;
                case ELpp.Lpp8:
                    return lpp8;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Returns the one-character string from hex 12 (code 18) for every listed model, empty for
        /// ModoGrafico, and throws for an undefined model. Epson's cpp10 and cpp12 also begin with
        /// this same character.
        /// </summary>
        public string GetComandoEject(EModeloImpressora modeloImpressora)
        {
            string lt = string.Empty;

            switch (modeloImpressora)
            {
                case EModeloImpressora.Epson:
                case EModeloImpressora.Emilia:
                case EModeloImpressora.HpInkjet:
                case EModeloImpressora.HpLaserJet:
                case EModeloImpressora.Bematech:
                    lt = Convert.ToChar(Convert.ToInt32("12", 16)).ToString(CultureInfo.InvariantCulture);
                    break;
                case EModeloImpressora.ModoGrafico:
                    break;
                default:
                    throw new ArgumentOutOfRangeException("modeloImpressora");
            }
            return lt;
        }

        /// <summary>
        /// Has the same shape as GetComandoEject, but the character comes from hex 0C (code 12). It
        /// is a different character from the eject one, which comes from hex 12 (code 18).
        /// </summary>
        public string GetComandoPageBreak(EModeloImpressora modeloImpressora)
        {
            string pagebreak = string.Empty;
            switch (modeloImpressora)
            {
                case EModeloImpressora.Epson:
                case EModeloImpressora.Emilia:
                case EModeloImpressora.HpInkjet:
                case EModeloImpressora.HpLaserJet:
                case EModeloImpressora.Bematech:
                    pagebreak = Convert.ToChar(Convert.ToInt32("0C", 16)).ToString(CultureInfo.InvariantCulture);
                    break;
                case EModeloImpressora.ModoGrafico:
                    break;
                default:
                    throw new ArgumentOutOfRangeException("modeloImpressora");
            }
            return pagebreak;
        }
    }
}
