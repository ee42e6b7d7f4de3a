/*
 * End-to-end tests of EnviarRequisicao. One starts the ServidorNFSe echo server under mono on a
 * free local port, sends a signed lot, and checks the operation name and that nfseDadosMsg arrived
 * unchanged. The other targets a port with nothing listening and expects Falha.
 */
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using MUNFSeInterop;
using Xunit;

namespace Testes
{
    public class TestesRequisicao
    {
        static string UrlLivre()
        {
            // Port 0 makes the system choose an unused port; stopping the listener frees it for
            // the server or, in the failure test, leaves it closed.
            TcpListener ouvinte = new TcpListener(IPAddress.Loopback, 0);
            ouvinte.Start();
            int porta = ((IPEndPoint)ouvinte.LocalEndpoint).Port;
            ouvinte.Stop();
            return "http://127.0.0.1:" + porta + "/";
        }

        [Fact]
        public void EnviarRequisicaoDevolveARespostaDoWebService()
        {
            string url = UrlLivre();
            ProcessStartInfo inicio = new ProcessStartInfo("mono", "\"" + Auxiliar.Caminho("ServidorNFSe.exe") + "\" " + url);
            inicio.UseShellExecute = false;
            inicio.RedirectStandardOutput = true;
            using (Process servidor = Process.Start(inicio))
            {
                try
                {
                    // Blocks until the server prints its startup line, which comes after Start, so
                    // the request is sent only once the listener accepts.
                    servidor.StandardOutput.ReadLine();
                    MUNFSeInterop.MUNFSeInterop nfse = new MUNFSeInterop.MUNFSeInterop();
                    string lote = nfse.AssinarXML(File.ReadAllText(Auxiliar.Caminho("lote.xml")), Auxiliar.CertificadoTeste().SerialNumber, "LoteRps");

                    Retorno codRetorno;
                    string resposta = nfse.EnviarRequisicao(TipoServico.RECEPCAO_PROCESSAMENTO_LOTE_RPS, url, "<cabecalho/>", lote, "", "", "", "", "", out codRetorno);

                    Assert.Equal(Retorno.Sucesso, codRetorno);
                    XmlDocument envelope = new XmlDocument();
                    envelope.LoadXml(resposta);
                    XmlDocument recebido = new XmlDocument();
                    recebido.LoadXml(envelope.GetElementsByTagName("outputXML", "http://nfse.abrasf.org.br")[0].InnerText);
                    Assert.Equal("RecepcionarLoteRps", recebido.DocumentElement["Operacao"].InnerText);
                    // Equal text shows the lot survived both ways: escaped by Enviar, unescaped
                    // when the server read it, then escaped again in outputXML.
                    Assert.Equal(lote, recebido.DocumentElement["nfseDadosMsg"].InnerText);
                }
                finally
                {
                    servidor.Kill();
                }
            }
        }

        [Fact]
        public void EnviarRequisicaoSemConexaoFalha()
        {
            Retorno codRetorno;
            new MUNFSeInterop.MUNFSeInterop().EnviarRequisicao(TipoServico.CONSULTA_NFSE, UrlLivre(), "<cabecalho/>", "<dados/>", "", "", "", "", "", out codRetorno);

            Assert.Equal(Retorno.Falha, codRetorno);
        }
    }
}
