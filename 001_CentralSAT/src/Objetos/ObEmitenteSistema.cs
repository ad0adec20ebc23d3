/*
 * Carries the issuing company's identification, address, phone and logo as settable strings, with
 * no logic or checks of its own.
 */
using System;
using CentralSAT.Suporte;

namespace CentralSAT.Objetos
{
    public class ObEmitenteSistema
    {
        public String CNPJ_CLI { get; set; }
        public String IE { get; set; }
        public String IM { get; set; }
        public String RazaoSocial { get; set; }
        public String NomeFantasia { get; set; }
        public String Endereco { get; set; }
        public String Cidade { get; set; }
        public String Telefone { get; set; }
        public String Logo { get; set; }
        
        
    }
}
