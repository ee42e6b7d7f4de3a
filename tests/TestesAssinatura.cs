/*
 * xUnit tests of signing. AssinarXML must give a verifiable signature that references the
 * element's Id and must strip accents from the text, and an unknown serial must yield an error
 * message. AssinaturaDigital must sign with exactly the certificate passed, even when another
 * certificate with the same subject is in the CurrentUser store.
 */
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using DalraLin;
using Xunit;

namespace Testes
{
    public class TestesAssinatura
    {
        [Fact]
        public void AssinarXMLAssinaATagSemAcentos()
        {
            MUNFSeInterop.MUNFSeInterop nfse = new MUNFSeInterop.MUNFSeInterop();

            string assinado = nfse.AssinarXML("<EnviarLoteRpsEnvio><LoteRps Id=\"lote1\"><Discriminacao>Serviço de manutenção</Discriminacao></LoteRps></EnviarLoteRpsEnvio>", Auxiliar.CertificadoTeste().SerialNumber, "LoteRps");

            XmlDocument documento = new XmlDocument();
            documento.LoadXml(assinado);
            Assert.True(Auxiliar.AssinaturaConfere(documento));
            // The reference URI is "#" plus the Id attribute of the signed element, so Id="lote1"
            // gives #lote1.
            Assert.Equal("#lote1", documento.GetElementsByTagName("Reference", "http://www.w3.org/2000/09/xmldsig#")[0].Attributes["URI"].Value);
            Assert.Equal("Servico de manutencao", documento.GetElementsByTagName("Discriminacao")[0].InnerText);
        }

        [Fact]
        public void AssinarXMLComSerialDesconhecidoDevolveAMensagemDeErro()
        {
            MUNFSeInterop.MUNFSeInterop nfse = new MUNFSeInterop.MUNFSeInterop();

            string resultado = nfse.AssinarXML("<LoteRps Id=\"lote1\"/>", "0123456789", "LoteRps");

            Assert.StartsWith("Erro: Problema ao acessar o certificado digital", resultado);
        }

        [Fact]
        public void AssinarUsaOCertificadoDadoEntreOsDeMesmoAssunto()
        {
            // Outro certificado (o vencido, ou o renovado) com o mesmo assunto do de teste e sem chave privada
            string arquivo = Path.GetTempFileName();
            // Creates a one-day self-signed certificate with the same subject; -keyout /dev/null
            // discards its key, so the loaded copy has no private key. This needs openssl and a
            // Unix-like system.
            Process.Start(new ProcessStartInfo("openssl", "req -x509 -newkey rsa:2048 -nodes -keyout /dev/null -days 1 -subj \"/CN=MUNFSeInterop Teste/O=DalraLin/C=BR\" -out " + arquivo) { UseShellExecute = false, RedirectStandardError = true }).WaitForExit();
            X509Certificate2 outro = new X509Certificate2(arquivo);
            X509Certificate2 escolhido = Auxiliar.CertificadoTeste();
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(outro);
            try
            {
                AssinaturaDigital assinatura = new AssinaturaDigital();

                Assert.Equal(0, assinatura.AssinarDocumento("<LoteRps Id=\"lote1\"/>", escolhido));
                // The key-less duplicate must give code 7 while the real one gives 0, which shows
                // that the certificate object passed, not its subject, decides the signing key.
                Assert.Equal(7, assinatura.AssinarDocumento("<LoteRps Id=\"lote1\"/>", outro));
                Assert.Equal(0, assinatura.Assinar("<LoteRps Id=\"lote1\"/>", "LoteRps", escolhido));
                Assert.Equal(7, assinatura.Assinar("<LoteRps Id=\"lote1\"/>", "LoteRps", outro));
            }
            finally
            {
                // Removing the duplicate in finally keeps CertificadoTeste's subject search from
                // meeting two matches in later tests.
                store.Remove(outro);
                store.Close();
                File.Delete(arquivo);
            }
        }
    }
}
