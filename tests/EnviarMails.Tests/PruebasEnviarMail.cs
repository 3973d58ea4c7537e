/*
 * Tests EnviarMail end to end against a local SMTP server started once in the static constructor,
 * which saves each accepted message as an .eml file in a temp folder. Each test's constructor
 * empties that folder, and Recibidos reads back what arrived, so assertions inspect raw message
 * text. Enviar fixes sender, subject, body and host, so each test varies only recipients,
 * password, attachments and importance.
 */
using System.Net;
using System.Text;
using Xunit;
using static EnviarMails.EnviarMails;

namespace EnviarMails.Tests
{
    /// <summary>
    /// Pruebas de EnviarMail contra el stand-in SMTP de stubs/, arrancado aqui en localhost:587.
    /// </summary>
    public class PruebasEnviarMail
    {
        static readonly string Carpeta = Path.Combine(Path.GetTempPath(), "enviarmails-pruebas");

        static PruebasEnviarMail()
        {
            SmtpStandIn.ServidorSmtp.Arrancar("yo@x.org", "clave", Carpeta, CancellationToken.None);
#pragma warning disable SYSLIB0014
            // The server's certificate is self-signed, so it is accepted by its subject alone;
            // without this the TLS handshake would fail.
            ServicePointManager.ServerCertificateValidationCallback = (s, Certificado, c, e) => Certificado?.Subject == "CN=localhost";
#pragma warning restore SYSLIB0014
        }

        public PruebasEnviarMail()
        {
            // xUnit builds a new instance per test, so this runs before each one and counts such
            // as Mensajes.Length reflect only the current test's sends.
            foreach (string Fichero in Directory.GetFiles(Carpeta, "*.eml")) File.Delete(Fichero);
        }

        static string[] Recibidos() => Directory.GetFiles(Carpeta, "*.eml").Select(File.ReadAllText).ToArray();

        /// <summary>
        /// The default password matches the user registered in the static constructor, so
        /// authentication fails only when a test passes another one, as with "mala".
        /// </summary>
        static bool Enviar(string To, string PassWord = "clave", string Ficheros = "", bool importante = false) =>
            EnviarMail("yo@x.org", To, "Asunto", "Cuerpo", "localhost", PassWord, "ignorado", Ficheros, importante);

        [Fact]
        public void EnviaUnMensajePorDestinatario()
        {
            // The empty entry between the commas produces no message: three comma-separated parts
            // yield exactly two files.
            Assert.True(Enviar("a@x.org,,b@y.org"));
            string[] Mensajes = Recibidos();
            Assert.Equal(2, Mensajes.Length);
            Assert.Single(Mensajes, m => m.Contains("To: a@x.org"));
            Assert.Single(Mensajes, m => m.Contains("To: b@y.org"));
            Assert.All(Mensajes, m =>
            {
                Assert.Contains("From: yo@x.org", m);
                Assert.Contains("Subject: Asunto", m);
                Assert.Contains("Cuerpo", m);
                Assert.DoesNotContain("X-Priority", m);
            });
        }

        [Fact]
        public void AdjuntaLosFicherosYMarcaImportante()
        {
            string Uno = Path.Combine(Carpeta, "uno.txt"), Dos = Path.Combine(Carpeta, "dos.txt");
            File.WriteAllText(Uno, "primero");
            File.WriteAllText(Dos, "segundo");
            Assert.True(Enviar("a@x.org,b@y.org", Ficheros: Uno + "," + Dos, importante: true));
            // Los ficheros quedan cerrados: nadie los tiene abiertos tras el envio.
            File.Open(Uno, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
            string[] Mensajes = Recibidos();
            Assert.Equal(2, Mensajes.Length);
            Assert.All(Mensajes, m =>
            {
                // Splitting on the header and subtracting one counts its occurrences: two
                // attachment parts give three pieces.
                Assert.Equal(2, m.Split("Content-Disposition: attachment;").Length - 1);
                Assert.Contains("modification-date=", m);
                Assert.Contains("name=uno.txt", m);
                Assert.Contains(Convert.ToBase64String(Encoding.UTF8.GetBytes("primero")), m);
                Assert.Contains("name=dos.txt", m);
                Assert.Contains(Convert.ToBase64String(Encoding.UTF8.GetBytes("segundo")), m);
                Assert.Contains("X-Priority: 1", m);
                Assert.Contains("Importance: high", m);
            });
        }

        [Fact]
        public void UnEnvioFallidoDaFalse()
        {
            string Uno = Path.Combine(Carpeta, "uno.txt");
            File.WriteAllText(Uno, "primero");
            Assert.False(Enviar("a@x.org", PassWord: "mala", Ficheros: Uno));
            // An exclusive open succeeding shows the failed send also released the attachment.
            File.Open(Uno, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
            Assert.False(Enviar("a@x.org", Ficheros: Path.Combine(Carpeta, "no-existe.txt")));
            // A lone comma holds no address, so nothing is sent and the result is false.
            Assert.False(Enviar(","));
            Assert.Empty(Recibidos());
        }

        [Fact]
        public void DecideElUltimoDestinatario()
        {
            // Only the last address decides the result: an invalid first one still gives true, an
            // invalid last one gives false.
            Assert.True(Enviar("no es una direccion,a@x.org"));
            Assert.False(Enviar("a@x.org,no es una direccion"));
        }
    }
}
