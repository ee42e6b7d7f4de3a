using System.Xml;
using Xunit;

namespace Testes
{
    public class TestesAssinatura
    {
        [Fact]
        public void AssinarXMLAssinaODocumentoSemAcentos()
        {
            MUNFSeInterop.MUNFSeInterop nfse = new MUNFSeInterop.MUNFSeInterop();

            string assinado = nfse.AssinarXML("<LoteRps Id=\"lote1\"><Discriminacao>Serviço de manutenção</Discriminacao></LoteRps>", Auxiliar.CertificadoTeste().SerialNumber, "LoteRps");

            XmlDocument documento = new XmlDocument();
            documento.LoadXml(assinado);
            Assert.True(Auxiliar.AssinaturaConfere(documento));
            Assert.Equal("Servico de manutencao", documento.GetElementsByTagName("Discriminacao")[0].InnerText);
        }

        [Fact]
        public void AssinarXMLComSerialDesconhecidoDevolveAMensagemDeErro()
        {
            MUNFSeInterop.MUNFSeInterop nfse = new MUNFSeInterop.MUNFSeInterop();

            string resultado = nfse.AssinarXML("<LoteRps Id=\"lote1\"/>", "0123456789", "LoteRps");

            Assert.StartsWith("Erro: Problema ao acessar o certificado digital", resultado);
        }
    }
}
