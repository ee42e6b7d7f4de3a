/*
 * Covers calls that open, or must not open, the certificate dialog, answered by
 * Auxiliar.ResponderDialogo's timer. Selecting returns and stores the chosen serial, and
 * cancelling returns an empty string. Signing a tag that has an Id opens no dialog, and a missing
 * or repeated tag fails with a code and a message naming it.
 */
using System.Windows.Forms;
using System.Xml;
using DalraLin;
using Xunit;

namespace Testes
{
    // Os testes que respondem a um diálogo ficam nesta classe, para não responderem ao de outro teste
    public class TestesDialogo
    {
        [Fact]
        public void SelecionarCertificadoDevolveOSerialEscolhido()
        {
            MUNFSeInterop.MUNFSeInterop nfse = new MUNFSeInterop.MUNFSeInterop();

            Auxiliar.ResponderDialogo();
            // The timer's Tick fires only while the dialog's modal loop pumps messages on this
            // thread, so the answer comes during this call.
            string serial = nfse.SelecionarCertificado("");

            Assert.Equal(Auxiliar.CertificadoTeste().SerialNumber, serial);
            Assert.Equal(serial, nfse.SerialCertificado);
        }

        [Fact]
        public void SelecionarCertificadoCanceladoDevolveSerialVazio()
        {
            Auxiliar.ResponderDialogo(false);

            Assert.Equal("", new MUNFSeInterop.MUNFSeInterop().SelecionarCertificado(""));
        }

        [Fact]
        public void AssinarTagComIdReferenciaOIdSemAbrirDialogo()
        {
            AssinaturaDigital assinatura = new AssinaturaDigital();

            Timer resposta = Auxiliar.ResponderDialogo();
            int codigo = assinatura.Assinar("<EnviarLoteRpsEnvio><LoteRps Id=\"lote1\"><NumeroLote>1</NumeroLote></LoteRps></EnviarLoteRpsEnvio>", "LoteRps", Auxiliar.CertificadoTeste());
            // The timer stops itself only when it answers a dialog, so it still being enabled here
            // proves none was opened.
            bool semDialogo = resposta.Enabled;
            resposta.Stop();

            Assert.True(semDialogo);
            Assert.Equal(0, codigo);
            XmlDocument documento = assinatura.XMLDocAssinado;
            Assert.Equal("#lote1", documento.GetElementsByTagName("Reference", "http://www.w3.org/2000/09/xmldsig#")[0].Attributes["URI"].Value);
            Assert.True(Auxiliar.AssinaturaConfere(documento));
        }

        [Theory]
        [InlineData("<Lotes><Outra/></Lotes>", 4)]
        [InlineData("<Lotes><LoteRps Id=\"a\"/><LoteRps Id=\"b\"/></Lotes>", 5)]
        public void AssinarTagAusenteOuRepetidaFalha(string xml, int codigoEsperado)
        {
            AssinaturaDigital assinatura = new AssinaturaDigital();

            // Expected codes: 4 when the tag is absent, 5 when it appears more than once.
            Assert.Equal(codigoEsperado, assinatura.Assinar(xml, "LoteRps", Auxiliar.CertificadoTeste()));
            Assert.Contains("LoteRps", assinatura.mensagemResultado);
        }
    }
}
