/*
 * Walks through the library via its IMUNFSeInterop interface from the console. It picks a
 * certificate, validates the XML file against the schema and signs its LoteRps element with the
 * chosen certificate's serial. It then sends the result to the given URL as a lot reception
 * request, printing each result. No step checks an earlier step's result.
 */
using System;
using System.IO;
using MUNFSeInterop;

namespace Exemplo
{
    ///
    /// <summary>
    /// Faz a parte do programa hospedeiro (cliente COM): usa a biblioteca pela interface IMUNFSeInterop.
    /// Uso: Exemplo.exe arquivo.xml arquivo.xsd URLWebServices
    /// </summary>
    class Program
    {
        /// <summary>
        /// SelecionarCertificado opens a Windows Forms dialog, which needs a single-threaded
        /// apartment.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("Uso: Exemplo.exe arquivo.xml arquivo.xsd URLWebServices");
                return 1;
            }

            IMUNFSeInterop nfse = new MUNFSeInterop.MUNFSeInterop();
            Retorno codRetorno;

            string serial = nfse.SelecionarCertificado("");
            Console.WriteLine("SelecionarCertificado: " + serial);

            string conteudoXML = File.ReadAllText(args[0]);
            string resultado = nfse.ValidarXML(conteudoXML, args[1], out codRetorno);
            Console.WriteLine("ValidarXML (" + codRetorno + "): " + resultado);

            string xmlAssinado = nfse.AssinarXML(conteudoXML, nfse.SerialCertificado, "LoteRps");
            Console.WriteLine("AssinarXML: " + xmlAssinado);

            string cabecalhoXML = "<cabecalho versao=\"1.00\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><versaoDados>1.00</versaoDados></cabecalho>";
            resultado = nfse.EnviarRequisicao(TipoServico.RECEPCAO_PROCESSAMENTO_LOTE_RPS, args[2], cabecalhoXML, xmlAssinado, "", "", "", "", "", out codRetorno);
            Console.WriteLine("EnviarRequisicao (" + codRetorno + "): " + resultado);

            nfse.Dispose();
            return 0;
        }
    }
}
