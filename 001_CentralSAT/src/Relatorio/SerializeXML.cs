/*
 * Declares a public list of DataTable objects and a serializa method taking an XML string and a
 * LogFile.
 */
using System;
using System.Collections.Generic;
using System.Data;
using CentralSAT.Objetos;
using CentralSAT.Suporte;

namespace CentralSAT.Relatorio
{
    public class SerializeXML
    {

        public List<DataTable> listaProdutos;
        
        public void serializa(String xml,LogFile log)
        {
           
        }
    }
}
