/*
 * Validates CF-e XML text against XSD schemas embedded in the assembly: one schema for issuing and
 * one for cancellation. Each method strips the XML declaration, loads its schema, reads the whole
 * document with a validating reader, and returns true when validation failed. Schema errors are
 * collected in MsgFalhaValidacao by the event handler, and exceptions set the same flag with their
 * message. Neither method resets the flag or the message, so both carry over between calls on the
 * same instance.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Net.Http;
using System.Xml.Schema;
using System.IO;
using System.Reflection;

namespace CentralSAT.Objetos
{
    public class VerificadorXML
    {
        private bool isFalhaValidacao = false;
        public string MsgFalhaValidacao;

        /// <summary>
        /// Returns true when the document failed validation or could not be checked, and false when
        /// it passed.
        /// </summary>
        public bool VerificarXMLEnvio(string xml)
        {
            try
            {
                //<?xml version="1.0" encoding="UTF-8"?>
                xml = xml.Replace("<?xml version=\"1.0\" encoding=\"UTF-8\"?>", "");

                string resourceName = string.Format("CentralSAT.Objetos.XSD.20150203_CfeRecepcaoValidador_0006.xsd");
                // GetManifestResourceStream returns null if the name is not embedded.
                // XmlReader.Create then throws, and the catch below reports it.
                Stream inputForValidation = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);

                XmlReaderSettings settings = new XmlReaderSettings();
                settings.Schemas.Add(null, XmlReader.Create(inputForValidation));
                settings.ValidationType = ValidationType.Schema;
                // Because a handler is attached, schema errors no longer throw. Reading continues,
                // so every error in the document is collected instead of only the first.
                settings.ValidationEventHandler += new System.Xml.Schema.ValidationEventHandler(ReaderValidationEventHandler);

                MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml));
                XmlReader xmlReader = XmlReader.Create(stream, settings);

                // Loop through the entire XML document; Schema validation occurs when you access a node
                while (xmlReader.Read()) { }

                if (isFalhaValidacao == true)
                {
                    // The prefix is added once, in front of all the error lines collected during
                    // the read.
                    MsgFalhaValidacao = "Falha nos dados do cupom: " + MsgFalhaValidacao;
                }
            }
            catch (Exception e)
            {
                // Text that is not well-formed XML makes Read throw XmlException even with a
                // handler attached. The exception message then replaces any schema errors gathered
                // so far.
                MsgFalhaValidacao = "Falha na verificação interna do cupom: " + e.Message;
                isFalhaValidacao = true;
            }

            return isFalhaValidacao;
        }

        /// <summary>
        /// Follows the same steps as VerificarXMLEnvio but uses the cancellation schema, and it
        /// also returns true on failure.
        /// </summary>
        public bool VerificarXMLCancelamento(string xml)
        {
            try
            {
                //<?xml version="1.0" encoding="UTF-8"?>
                xml = xml.Replace("<?xml version=\"1.0\" encoding=\"UTF-8\"?>", "");

                string resourceName = string.Format("CentralSAT.Objetos.XSD.V0007.CfeCancelamento_0007.xsd");
                Stream inputForValidation = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);

                XmlReaderSettings settings = new XmlReaderSettings();
                settings.Schemas.Add(null, XmlReader.Create(inputForValidation));
                settings.ValidationType = ValidationType.Schema;
                settings.ValidationEventHandler += new System.Xml.Schema.ValidationEventHandler(ReaderValidationEventHandler);

                MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml));
                XmlReader xmlReader = XmlReader.Create(stream, settings);

                // Loop through the entire XML document; Schema validation occurs when you access a node
                while (xmlReader.Read()) { }

                if (isFalhaValidacao == true)
                {
                    MsgFalhaValidacao = "Falha nos dados do cupom: " + MsgFalhaValidacao;
                }
            }
            catch (Exception e)
            {
                MsgFalhaValidacao = "Falha na verificação interna do cupom: " + e.Message;
                isFalhaValidacao = true;
            }

            return isFalhaValidacao;
        }

        private void ReaderValidationEventHandler(object sender, ValidationEventArgs args)
        {
            // Only errors are recorded. Warnings, such as elements the schema cannot check, are
            // ignored and do not make the document fail.
            if (args.Severity == XmlSeverityType.Error)
            {
                isFalhaValidacao = true;
                MsgFalhaValidacao += String.Format("{0}{1}", args.Message, Environment.NewLine);
            }
        }
    }
}
