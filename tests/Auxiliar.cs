using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Windows.Forms;
using System.Xml;

// Um teste põe no repositório um segundo certificado com o assunto do de teste: nenhum outro roda junto
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Testes
{
    static class Auxiliar
    {
        // Arquivos copiados para a pasta dos testes (o lote e o schema de exemplo/, o ServidorNFSe.exe)
        public static string Caminho(string arquivo)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, arquivo);
        }

        // Instalado por stubs/certificado-teste.sh
        public static X509Certificate2 CertificadoTeste()
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            // validOnly is false, so a self-signed or expired test certificate still matches; [0]
            // throws if none is installed.
            X509Certificate2 certificado = store.Certificates.Find(X509FindType.FindBySubjectName, "MUNFSeInterop Teste", false)[0];
            store.Close();
            return certificado;
        }

        // Responde (OK, ou Cancelar) ao próximo diálogo modal aberto nesta thread; o timer para ao responder
        public static Timer ResponderDialogo(bool aceitar = true)
        {
            Timer timer = new Timer();
            timer.Interval = 300;
            // A Windows Forms timer ticks only while this thread pumps messages, which in practice
            // means inside the modal loop of the dialog under test.
            timer.Tick += (sender, e) =>
            {
                if (Application.OpenForms.Count > 0)
                {
                    timer.Stop();
                    // The last open form is taken as the newest one, the modal dialog.
                    Form dialogo = Application.OpenForms[Application.OpenForms.Count - 1];
                    (aceitar ? dialogo.AcceptButton : dialogo.CancelButton).PerformClick();
                }
            };
            timer.Start();
            return timer;
        }

        public static bool AssinaturaConfere(XmlDocument documento)
        {
            SignedXml signedXml = new SignedXml(documento);
            signedXml.LoadXml((XmlElement)documento.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
            return signedXml.CheckSignature();
        }
    }
}
