/*
 * Builds parts of the NF-e XML from the shared _notaModel and adds them to the shared _xmlDoc: the
 * billing block cobr, made of one fat element followed by dup elements, and the
 * additional-information block infAdic. Each block is first filled as an ExpandoObject, turned
 * into an XElement by DynamicHelper.ConvertToXml, and then read into _xmlDoc with ReadNode so the
 * new nodes belong to that document and can be appended there. The file also builds the access
 * key. GerarChaveAcessoBase joins the zero-padded fields into the base key, and GerarChaveAcesso
 * then adds the modulus-11 check digit from CalcularDigitoVerificador.
 */
using CentralSAT;
using System.Runtime.CompilerServices;
namespace FrameworkMVC.UtilsEspecificos.NFe {
    using System;
    using FrameworkMVC.Classes;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using FrameworkMVC;
    using FrameworkMVC.Models;
    using System.Globalization;
    using System.Security.Cryptography.X509Certificates;
    using System.Xml.Linq;
    using FrameworkMVC.Code;
    using System.Xml;

    /// <summary>
    /// Classe criada apenas para geração da NFe.
    /// </summary>
    public partial class NfeXML
    {
        /// <summary>
        /// The duplicate elements are built first but appended after fat, so inside cobr the fat
        /// element always comes before every dup.
        /// </summary>
        private XmlElement GerarElementoCobranca() {
		    // Gera o item referente a <dup>.
            IList<XmlElement> listaDuplicatas = this.GerarElementoDuplicatas();

		    // Gera Número da fatura
            dynamic objCobranca = new System.Dynamic.ExpandoObject();
            // Both vOrig and vLiq below take the note total, formatted with en-US culture and the
            // 0.00 pattern, so 1234.5 becomes "1234.50" with a dot separator and no grouping.
            objCobranca.nFat = this._notaModel.IdentificacaoEValoresDaNFe.NumeroDocumento;

            // Gera os dados do valor da cobrança
            objCobranca.vOrig = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", _notaModel.IdentificacaoEValoresDaNFe.ValorTotalNota).Replace(',','.');
            objCobranca.vLiq = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", _notaModel.IdentificacaoEValoresDaNFe.ValorTotalNota).Replace(',', '.');
            
            // Converte o objeto que gerou para XML
            XElement xmlCobranca = DynamicHelper.ConvertToXml(objCobranca, "fat");
            // ReadNode returns a node owned by _xmlDoc, and AppendChild needs that ownership; a
            // node from another document could not be appended.
            XmlElement elemCobranca = this._xmlDoc.CreateElement("cobr");
            elemCobranca.AppendChild(this._xmlDoc.ReadNode(xmlCobranca.CreateReader()) as XmlElement);

		    // Acrescenta a lista de duplicatas <dup></dup> gerada acima
            foreach (XmlElement dupItem in listaDuplicatas) {
                elemCobranca.AppendChild(dupItem);
            }

            return elemCobranca;
        }

        /// <summary>
        /// Returns one dup element per entry of DuplicatasNFe, in list order. An empty list gives
        /// an empty result, and cobr then holds only fat.
        /// </summary>
        private IList<XmlElement> GerarElementoDuplicatas() {
            List<XmlElement> listaDuplicatas = new List<XmlElement>();

            IList<DuplicataNFe> duplicatas = this._notaModel.DuplicatasNFe;
            foreach (DuplicataNFe duplicata in duplicatas) {
                dynamic objDupl = new System.Dynamic.ExpandoObject();
                // nDup goes through Uteis.FormataValor with 60. dVenc is assigned unformatted, so
                // its XML text depends on DynamicHelper.ConvertToXml.
                objDupl.nDup = Uteis.FormataValor(duplicata.Numero, 60);
                objDupl.dVenc = duplicata.DataVencimento;
                objDupl.vDup = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:0.00}", duplicata.Valor).Replace(',', '.').Replace(',', '.');

                // Converte o objeto que gerou para XML
                XElement xmlDupl = DynamicHelper.ConvertToXml(objDupl, "dup");
                XmlElement elemDupl = this._xmlDoc.ReadNode(xmlDupl.CreateReader()) as XmlElement;
                listaDuplicatas.Add(elemDupl);
            }

            return listaDuplicatas;
        }

        /// <summary>
        /// Returns null when the note has no InformacoesAdicionais, so the caller must check for
        /// null before appending.
        /// </summary>
        private XmlElement GerarElementoInfoAdicional() {
            if (this._notaModel.InformacoesAdicionais == null) {
                return null;
            }

            dynamic objInfAdicionais = new System.Dynamic.ExpandoObject();
            // Each child is added only when its text is non-empty, so an empty infFisco or infCpl
            // is left out and not written as an empty tag.
            if (!string.IsNullOrEmpty(this._notaModel.InformacoesAdicionais.InfoFisco)) {
                objInfAdicionais.infAdFisco = Uteis.FormataValor(this._notaModel.InformacoesAdicionais.InfoFisco, 2000);
            }
            if (!string.IsNullOrEmpty(this._notaModel.InformacoesAdicionais.InfoComplementar)) {
                objInfAdicionais.infCpl = Uteis.FormataValor(this._notaModel.InformacoesAdicionais.InfoComplementar, 5000);
            }

            // Converte o objeto que gerou para XML
            XElement xmlInfAdic = DynamicHelper.ConvertToXml(objInfAdicionais, "infAdic");
            return this._xmlDoc.ReadNode(xmlInfAdic.CreateReader()) as XmlElement;
        }
        /// <summary>
        /// Any zero numeric field, or an empty modelo, stops key generation with an
        /// IxviniaWebException that names the missing field. A zero serie or numeroNota is
        /// accepted.
        /// </summary>
        private string GerarChaveAcessoBase(int codUfIbge, int anoEmissao, int mesEmissao, Int64 numCNPJ, string modelo,
            int serie, int numeroNota, int tipoEmissao, int codigoNumerico) {
            if (codUfIbge == 0) {
                throw new IxviniaWebException("Não é possível gerar a Chave de acesso pois o CÓDIGO DE UF DO IBGE não está preenchido. Verifique o campo Cidade/UF do cadastro do Emitente.");
            }
            if (anoEmissao == 0) {
                throw new IxviniaWebException("Não é possível gerar a Chave de acesso pois o ANO DE EMISSÃO não está preenchido.");
            }
            if (mesEmissao == 0) {
                throw new IxviniaWebException("Não é possível gerar a Chave de acesso pois o MÊS DE EMISSÃO não está preenchido.");
            }
            if (numCNPJ == 0) {
                throw new IxviniaWebException("Não é possível gerar a Chave de acesso pois o CNPJ não está preenchido. Verifique o cadastro do Emitente.");
            }
            if (string.IsNullOrEmpty(modelo)) {
                throw new IxviniaWebException("Não é possível gerar a Chave de acesso pois o MODELO não está preenchido.");
            }
            if (tipoEmissao == 0) {
                throw new IxviniaWebException("Não é possível gerar a Chave de acesso pois o TIPO DE EMISSÃO não está preenchido.");
            }
            if (codigoNumerico == 0) {
                throw new IxviniaWebException("Não é possível gerar a Chave de acesso pois o CÓDIGO NUMÉRICO não está preenchido.");
            }

            StringBuilder sbchave = new StringBuilder();

            // Keeps the third and fourth characters of the year, so 2024 becomes 24. A year with
            // fewer than four digits makes Substring throw.
            int ano = Convert.ToInt32(anoEmissao.ToString(CultureInfo.InvariantCulture).Substring(2, 2));

            // The fields follow a fixed order with these D widths: UF 2, year and month 4, CNPJ
            // 14, model 2, series 3, number 9, emission type 1, code 8. D padding adds leading
            // zeros but never cuts a value, so any value longer than its width breaks the layout.
            sbchave.Append(string.Format("{0:D2}", codUfIbge));
            sbchave.Append(string.Format("{0:D2}{1:D2}", ano, mesEmissao));
            sbchave.Append(string.Format("{0:D14}", numCNPJ));
            sbchave.Append(string.Format("{0:D2}", modelo));
            sbchave.Append(string.Format("{0:D3}", serie));
            sbchave.Append(string.Format("{0:D9}", numeroNota));
            sbchave.Append(string.Format("{0:D1}", tipoEmissao));
            sbchave.Append(string.Format("{0:D8}", codigoNumerico));

            return sbchave.ToString();
        }
        /// <summary>
        /// The full key is the base key with its single check digit appended at the end.
        /// </summary>
        private string GerarChaveAcesso(string chaveAcessoBase) {
            int digitoVerificador = this.CalcularDigitoVerificador(chaveAcessoBase);
            return chaveAcessoBase + digitoVerificador;
        }
        /// <summary>
        /// Reads the base key from right to left, multiplying each digit by weights 2 to 9 that
        /// repeat. Every character must be a digit, or Int32.Parse throws.
        /// </summary>
        private int CalcularDigitoVerificador(string chaveAcessoBase) {
            int peso = 2;
            int soma = 0;
            int i = chaveAcessoBase.Length;

            for (; i > 0; i--) {
                int numero = Int32.Parse(chaveAcessoBase[i - 1].ToString(CultureInfo.InvariantCulture));

                soma += numero * peso;

                peso++;

                if (peso > 9)
                {
                    peso = 2;
                }
            }

            // Example: for "123", the sum is 3×2 + 2×3 + 1×4 = 16, and 16 % 11 = 5, so the digit
            // is 11 − 5 = 6. A remainder of 0 or 1 gives 0.
            int resto = soma % 11;
            int valorDV;

            if ((resto == 0) | (resto == 1))
            {
                valorDV = 0;
            }
            else
            {
                valorDV = 11 - resto;
            }

            if (valorDV > 9)
            {
                throw new Exception(string.Format("O digito da NFe não pode ser maior que 9. {0}", chaveAcessoBase));
            }

            return valorDV;
        }
    }
}
