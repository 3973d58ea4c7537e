// Stand-in del servidor SMTP que usa EnviarMails; no es parte de la biblioteca. Sirve STARTTLS y
// AUTH en localhost:587 a traves del paquete SmtpServer, acepta un solo usuario y guarda cada
// mensaje recibido como un fichero .eml.
using System.Buffers;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.Protocol;
using SmtpServer.Storage;

namespace SmtpStandIn
{
    /// <summary>
    /// Servidor SMTP de pruebas en localhost:587.
    /// </summary>
    public static class ServidorSmtp
    {
        /// <summary>
        /// Uso: SmtpStandIn usuario password carpeta
        /// </summary>
        public static Task Main(string[] args) => Arrancar(args[0], args[1], args[2], CancellationToken.None);

        /// <summary>
        /// Arranca el servidor; su certificado para CN=localhost queda en carpeta/localhost.pem.
        /// </summary>
        /// <returns>La tarea del servidor, que acaba al cancelar</returns>
        public static Task Arrancar(string Usuario, string PassWord, string Carpeta, CancellationToken Cancelar)
        {
            Directory.CreateDirectory(Carpeta);
            var Peticion = new CertificateRequest("CN=localhost", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            X509Certificate2 Certificado = Peticion.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
            string FicheroPem = Path.Combine(Carpeta, "localhost.pem");
            File.WriteAllText(FicheroPem, Certificado.ExportCertificatePem());

            ISmtpServerOptions Opciones = new SmtpServerOptionsBuilder().ServerName("localhost")
                .Endpoint(b => b.Endpoint(new IPEndPoint(IPAddress.Loopback, 587)).AllowUnsecureAuthentication(false)
                    .AuthenticationRequired(true).Certificate(Certificado))
                .Build();
            var Servicios = new SmtpServer.ComponentModel.ServiceProvider();
            Servicios.Add(new Autenticador(Usuario, PassWord));
            Servicios.Add(new Almacen(Carpeta));
            Console.WriteLine($"Escuchando en localhost:587; certificado en {FicheroPem}");
            return new SmtpServer.SmtpServer(Opciones, Servicios).StartAsync(Cancelar);
        }

        /// <summary>
        /// Acepta solo el usuario y la password dados.
        /// </summary>
        class Autenticador(string Usuario, string PassWord) : UserAuthenticator
        {
            public override Task<bool> AuthenticateAsync(ISessionContext Contexto, string User, string Password, CancellationToken Cancelar) =>
                Task.FromResult(User == Usuario && Password == PassWord);
        }

        /// <summary>
        /// Guarda cada mensaje en la carpeta como un .eml.
        /// </summary>
        class Almacen(string Carpeta) : MessageStore
        {
            public override async Task<SmtpResponse> SaveAsync(ISessionContext Contexto, IMessageTransaction Transaccion, ReadOnlySequence<byte> Mensaje, CancellationToken Cancelar)
            {
                string Fichero = Path.Combine(Carpeta, Guid.NewGuid() + ".eml");
                await File.WriteAllBytesAsync(Fichero, Mensaje.ToArray(), Cancelar);
                Console.WriteLine($"Mensaje guardado en {Fichero}");
                return SmtpResponse.Ok;
            }
        }
    }
}
