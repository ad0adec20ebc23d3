/*
 * Sends HTML email over SMTP using sender and server settings fixed at construction. Each
 * EnviarEmail overload builds a MailMessage from the caller's recipients, encodes subject and body
 * as ISO-8859-1, adds any attachments and sends through a new SmtpClient. Each overload either
 * returns true or throws IxviniaWebException. Every failure inside the try, including the method's
 * own empty-recipient check, is caught and rethrown with the underlying message appended.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using System.Text;
using FrameworkMVC.Code;

namespace FrameworkMVC.Services
{
    public class ServiceEmail
    {
        /// <summary>
        /// Sender address and name, login and SMTP settings are read-only after construction and
        /// are reused for every message this instance sends.
        /// </summary>
        private readonly string _emailDe;
        private readonly string _nomeRemetente;
        private readonly string _usuarioEmail;
        private readonly string _senhaEmail;
        private readonly string _hostSmtp;
        private readonly int _portaSmtp;
        private readonly bool _utilizaSsl;

        public ServiceEmail(string emailDe, string nomeRemetente, string usuarioEmail, string senhaEmail,
            string hostSmtp, int portaSmtp, bool utilizaSsl)
        {
            _emailDe = emailDe;
            _nomeRemetente = nomeRemetente;
            _usuarioEmail = usuarioEmail;
            _senhaEmail = senhaEmail;
            _hostSmtp = hostSmtp;
            _portaSmtp = portaSmtp;
            _utilizaSsl = utilizaSsl;
        }

        /// <summary>
        /// Overload for recipients already parsed into MailAddress objects, plus attachments.
        /// </summary>
        public bool EnviarEmail(List<MailAddress> emailPara, string assunto, StringBuilder htmlBody, List<Attachment> anexos)
        {
            try
            {
                MailMessage msg = new MailMessage();

                // ReplyTo is set to the sender, so replies go back to the same address.
                msg.From = new MailAddress(_emailDe, _nomeRemetente);
                msg.ReplyTo = new MailAddress(_emailDe, _nomeRemetente);

                // An empty list is rejected. A null list, or a null anexos below, throws
                // NullReferenceException, which the catch also wraps.
                if (emailPara.Count > 0)
                {
                    foreach (MailAddress mail in emailPara)
                    {
                        msg.To.Add(mail);
                    }
                }
                else throw new IxviniaWebException("Houve um erro ao enviar o email. Lista de Destinatários se encontra vazia.");

                msg.Priority = MailPriority.Normal;
                msg.IsBodyHtml = true;
                msg.Subject = assunto;
                msg.Body = htmlBody.ToString();
                // Subject and body are both encoded as Latin-1 rather than the library default.
                msg.SubjectEncoding = Encoding.GetEncoding("ISO-8859-1");
                msg.BodyEncoding = Encoding.GetEncoding("ISO-8859-1");

                foreach (Attachment mail in anexos)
                {
                    msg.Attachments.Add(mail);
                }

                // A new client is built for each call from the stored settings, with explicit
                // credentials, port and SSL flag.
                SmtpClient client = new SmtpClient()
                {
                    Host = _hostSmtp,
                    Credentials = new NetworkCredential(_usuarioEmail, _senhaEmail),
                    Port = _portaSmtp,
                    EnableSsl = _utilizaSsl
                };

                client.Send(msg);

                return true;
            }
            catch (Exception ex)
            {
                // The original message is appended to the generic hint. For an empty list, the
                // text therefore holds both the configuration hint and the empty-list message.
                throw new IxviniaWebException("Houve um erro ao enviar o email. Verifique se os parâmetros de configuração de envio do mesmo estão corretos. " + ex.Message);
            }
        }

        /// <summary>
        /// Same flow as the overload above, without attachments; it also rejects an empty list.
        /// </summary>
        public bool EnviarEmail(List<MailAddress> emailPara, string assunto, StringBuilder htmlBody)
        {
            try
            {
                MailMessage msg = new MailMessage();

                msg.From = new MailAddress(_emailDe, _nomeRemetente);
                msg.ReplyTo = new MailAddress(_emailDe, _nomeRemetente);

                if (emailPara.Count > 0)
                {
                    foreach (MailAddress mail in emailPara)
                    {
                        msg.To.Add(mail);
                    }
                }
                else throw new IxviniaWebException("Houve um erro ao enviar o email. Lista de Destinatários se encontra vazia.");

                msg.Priority = MailPriority.Normal;
                msg.IsBodyHtml = true;
                msg.Subject = assunto;
                msg.Body = htmlBody.ToString();
                msg.SubjectEncoding = Encoding.GetEncoding("ISO-8859-1");
                msg.BodyEncoding = Encoding.GetEncoding("ISO-8859-1");

                SmtpClient client = new SmtpClient()
                {
                    Host = _hostSmtp,
                    Credentials = new NetworkCredential(_usuarioEmail, _senhaEmail),
                    Port = _portaSmtp,
                    EnableSsl = _utilizaSsl
                };

                client.Send(msg);

                return true;
            }
            catch (Exception ex)
            {
                throw new IxviniaWebException("Houve um erro ao enviar o email. Verifique se os parâmetros de configuração de envio do mesmo estão corretos. " + ex.Message);
            }
        }

        /// <summary>
        /// String-based overload: each of To, CC and Bcc may hold several addresses separated by
        /// ';' or ','. The boolean flags add high priority, a hidden copy to the sender and a
        /// read-receipt request.
        /// </summary>
        public bool EnviarEmail(string emailPara, string emailCC, string emailCCO, bool prioridade, bool receberCopia, bool solicitarConfirmacao, string assunto, string htmlBody, List<Attachment> anexos)
        {
            try
            {
                MailMessage msg = new MailMessage();

                msg.From = new MailAddress(_emailDe, _nomeRemetente);
                msg.ReplyTo = new MailAddress(_emailDe, _nomeRemetente);

                if (string.IsNullOrEmpty(emailPara) && string.IsNullOrEmpty(emailCC) && string.IsNullOrEmpty(emailCCO)) 
                    throw new IxviniaWebException("Houve um erro ao enviar o email. Lista de Destinatários se encontra vazia.");

                emailPara = (emailPara ?? string.Empty).Replace(';', ',');
                emailCC = (emailCC ?? string.Empty).Replace(';', ',');
                emailCCO = (emailCCO ?? string.Empty).Replace(';', ',');

                if (!string.IsNullOrEmpty(emailPara))
                {
                    msg.To.Add(emailPara);
                }

                if (!string.IsNullOrEmpty(emailCC))
                {
                    msg.CC.Add(emailCC);
                }

                if (!string.IsNullOrEmpty(emailCCO))
                {
                    msg.Bcc.Add(emailCCO);
                }

                if (solicitarConfirmacao)
                {
                    // Asks the receiving client to send a read receipt to the sender address.
                    msg.Headers.Add("Disposition-Notification-To", _emailDe);
                }

                if (receberCopia)
                {
                    // The sender copy goes to Bcc, so other recipients do not see it.
                    msg.Bcc.Add(_emailDe);
                }

                // prioridade true marks the message High; false leaves it Normal, the fixed value
                // in the other overloads.
                msg.Priority = prioridade ? MailPriority.High : MailPriority.Normal;
                msg.IsBodyHtml = true;
                msg.Subject = assunto;
                msg.Body = htmlBody;
                msg.SubjectEncoding = Encoding.GetEncoding("ISO-8859-1");
                msg.BodyEncoding = Encoding.GetEncoding("ISO-8859-1");

                // anexos must not be null; pass an empty list when there is nothing to attach.
                foreach (Attachment mail in anexos)
                {
                    msg.Attachments.Add(mail);
                }

                // Unlike the other overloads, this one also turns off default credentials and sets
                // delivery to Network, so the message goes straight to the SMTP host.
                SmtpClient client = new SmtpClient()
                {
                    UseDefaultCredentials = false,
                    Host = _hostSmtp,
                    Credentials = new NetworkCredential(_usuarioEmail, _senhaEmail),
                    Port = _portaSmtp,
                    EnableSsl = _utilizaSsl,
                    DeliveryMethod = SmtpDeliveryMethod.Network
                };

                client.Send(msg);

                return true;
            }
            catch (Exception ex)
            {
                throw new IxviniaWebException("Houve um erro ao enviar o email. Verifique se os parâmetros de configuração de envio do mesmo estão corretos. " + ex.Message);
            }
        }
    }
}
