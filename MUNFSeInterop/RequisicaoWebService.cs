/*
 * Sends one NFS-e operation to a SOAP 1.1 endpoint and returns the reply text, with the outcome in
 * the out Retorno. Enviar maps TipoServico to an operation name and wraps the header and signed
 * data as escaped text in an ABRASF envelope. It posts the envelope with a matching SOAPAction
 * header, through a proxy if one is given, and reads the body with LerResposta. Failures inside
 * the try become a message starting with "Erro:" and Retorno.Falha.
 */
using System;
using System.IO;
using System.Net;
using System.Security;
using System.Text;

namespace MUNFSeInterop
{
    ///
    /// <summary>
    /// Classe responsavel por realizar a requisicao (SOAP 1.1, ABRASF) no webservice de NFS-e do municipio.
    /// </summary>
    public class RequisicaoWebService
    {
        # region -->> Atributos

        // Operacoes do webservice, na ordem de TipoServico
        private static readonly string[] Operacoes = { "RecepcionarLoteRps", "GerarNfse", "ConsultarSituacaoLoteRps",
                                                       "ConsultarNfsePorRps", "ConsultarLoteRps", "ConsultarNfse", "CancelarNfse" };

        #endregion

        # region -->> Metodos Publicos

        ///
        /// <summary>
        /// Metodo para enviar a requisicao ao webservice e devolver o texto da resposta.
        /// </summary>
        public string Enviar(TipoServico servico, string URLWebServices, string cabecalhoXML, string conteudoXMLAssinado, string proxy_server, string proxy_port, string proxy_user, string proxy_pwd, string proxy_domain, out Retorno codRetorno)
        {
            // The enum value is used as the array index, so TipoServico's order must match
            // Operacoes (RECEPCAO_PROCESSAMENTO_LOTE_RPS gives RecepcionarLoteRps); an
            // out-of-range value throws here, outside the try.
            string operacao = Operacoes[(int)servico];
            // Escaping turns both XML payloads into plain text content of nfseCabecMsg and
            // nfseDadosMsg, so the receiver gets the original XML back from InnerText.
            string envelope = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" +
                "<" + operacao + "Request xmlns=\"http://nfse.abrasf.org.br\">" +
                "<nfseCabecMsg>" + SecurityElement.Escape(cabecalhoXML) + "</nfseCabecMsg>" +
                "<nfseDadosMsg>" + SecurityElement.Escape(conteudoXMLAssinado) + "</nfseDadosMsg>" +
                "</" + operacao + "Request></soap:Body></soap:Envelope>";

            try
            {
                HttpWebRequest requisicao = (HttpWebRequest)WebRequest.Create(URLWebServices);
                requisicao.Method = "POST";
                requisicao.ContentType = "text/xml; charset=utf-8";
                requisicao.Headers.Add("SOAPAction", "http://nfse.abrasf.org.br/" + operacao);

                if (!string.IsNullOrEmpty(proxy_server))
                {
                    // The proxy is set only when a server is given; a port that int.Parse rejects
                    // ends in the general catch as Falha.
                    WebProxy proxy = new WebProxy(proxy_server, int.Parse(proxy_port));
                    if (!string.IsNullOrEmpty(proxy_user))
                    {
                        proxy.Credentials = new NetworkCredential(proxy_user, proxy_pwd, proxy_domain);
                    }
                    requisicao.Proxy = proxy;
                }

                byte[] corpo = Encoding.UTF8.GetBytes(envelope);
                using (Stream fluxo = requisicao.GetRequestStream())
                {
                    fluxo.Write(corpo, 0, corpo.Length);
                }

                using (WebResponse resposta = requisicao.GetResponse())
                {
                    codRetorno = Retorno.Sucesso;
                    return LerResposta(resposta);
                }
            }
            catch (WebException caught) when (caught.Response != null)
            {
                // An HTTP error status arrives as a WebException that carries the response, and
                // its body is appended so the service's explanation is kept.
                codRetorno = Retorno.Falha;
                return "Erro: Na requisicao ao webservice - " + caught.Message + Environment.NewLine + LerResposta(caught.Response);
            }
            catch (Exception caught)
            {
                codRetorno = Retorno.Falha;
                return "Erro: Na requisicao ao webservice - " + caught.Message;
            }
        }

        #endregion

        # region -->> Metodos Privados

        private static string LerResposta(WebResponse resposta)
        {
            // Without a byte-order mark StreamReader decodes as UTF-8, whatever charset the
            // Content-Type names.
            using (StreamReader leitor = new StreamReader(resposta.GetResponseStream()))
            {
                return leitor.ReadToEnd();
            }
        }

        #endregion
    }
}
