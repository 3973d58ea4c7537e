using System;
using System.Net.Mail;
using System.Net;
using System.IO;
using System.Net.Mime;

namespace EnviarMails
{
    /// <summary>
    /// Clase que me permite enviar correos.
    /// </summary>
    public class EnviarMails
    {
        /// <summary>
        /// Metodo encargado de realizar el envio de un mail
        /// </summary>
        /// <param name="From">Cuenta de correo del que emite el mensaje</param>
        /// <param name="To">Cuenta o cuentas de correo de destino del mensaje(multiples destinatarios separados por comas)</param>
        /// <param name="Subject">Asunto del mensaje</param>
        /// <param name="Body">Cuerpo del mensaje</param>
        /// <param name="stmpClient">Servidor stmp</param>
        /// <param name="PassWord">PassWord del usuario que emite el mensaje</param>
        /// <param name="Host">Servidor de correo</param>
        /// <param name="Ficheros">ficheros a adjuntar si hay, sino se deja a cadena vacia.(multiples ficheors separados por comas)</param>
        /// <param name="importante">Si lo que se manda es importante o no</param>
        public static bool EnviarMail(string From, string To, string Subject, string Body, string stmpClient, string PassWord, string Host, string Ficheros,bool importante)
        {
            bool EnvioCorrecto = false;
            using MailMessage NuevoMsj = new MailMessage();
            // Empty entries are dropped, so "a@x,,b@y" gives two recipients; spaces around names
            // are not trimmed.
            string[] MailsDestino = To.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            foreach ( string strmail in MailsDestino)
            { 
                // Each recipient is sent a separate message, so one bad address or failed send
                // only marks that pass false and the loop goes on.
                try
                {
                    // The same MailMessage is reused for every recipient, so clearing here stops
                    // earlier recipients and attachments from piling up.
                    NuevoMsj.To.Clear();
                    // Attachments are created again on every pass, so each file is opened once per
                    // recipient; the previous ones are disposed first, which closes their files.
                    foreach (Attachment Adjunto in NuevoMsj.Attachments) { Adjunto.Dispose(); }
                    NuevoMsj.Attachments.Clear();

                    //Asigno los datos(From,To,Subject,Body)
                    NuevoMsj.From =  new MailAddress(From);
                    NuevoMsj.To.Add(strmail);
                    NuevoMsj.Subject = Subject.ToString();
                    NuevoMsj.Body = Body.ToString();

                    //Si lo marco con Importante le cambio la pridoridad
                    if (importante){NuevoMsj.Priority = MailPriority.High;}

                    //Realizo la configuracion de las credenciales
                    using SmtpClient smtpClient = new SmtpClient(stmpClient);
                    // The sender address doubles as the login name.
                    smtpClient.Credentials = new NetworkCredential(From, PassWord.ToString());
                    // Port 587 with EnableSsl uses STARTTLS; the Host argument is never used, only
                    // stmpClient names the server.
                    smtpClient.Port = 587;
                    smtpClient.EnableSsl = true;

                    //si es que hay ficheros los añado al mensaje
                    if(Ficheros.Length > 0)
                    {

                        string[] LstFichAAdjuntar = Ficheros.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                        //Añado los archivos que son adjuntos 
                        foreach (string Fich in LstFichAAdjuntar)
                        {
                            //Creamos el adjunto a partir del fichero
                            Attachment MailFich = new Attachment(Fich);

                            //Con ContentDisposition asignamos las fechas de creacion, ultima escritura y ultimo acceso de los ficheros
                            ContentDisposition CargaFicheros = MailFich.ContentDisposition;
                            // The file dates are copied into the attachment headers so the
                            // receiver sees the original times.
                            CargaFicheros.CreationDate = File.GetCreationTime(Fich);
                            CargaFicheros.ModificationDate = File.GetLastWriteTime(Fich);
                            CargaFicheros.ReadDate = File.GetLastAccessTime(Fich);

                            //Añadimos el fichero adjunto al mensaje
                            NuevoMsj.Attachments.Add(MailFich);

                        }
                    }
                    
                    smtpClient.Send(NuevoMsj);
                    EnvioCorrecto = true;
                }
                catch (Exception)
                {
                    // Any exception, such as a missing file or a rejected login, counts as a
                    // failed send without rethrowing.
                    EnvioCorrecto = false;
                }
            }
            // Only the outcome of the last recipient is returned, so earlier failures are hidden
            // when the last send succeeds, and an empty or all-comma To gives false with nothing
            // sent.
            return EnvioCorrecto;
        }
    }
}
