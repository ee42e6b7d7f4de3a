// Substituto (stand-in) do webservice de NFS-e do município, que não se alcança daqui:
// responde a cada requisição SOAP com <Operacao>Response, cujo outputXML devolve o que recebeu
// (a operação e o nfseDadosMsg). Uso: ServidorNFSe.exe http://127.0.0.1:PORTA/
using System;
using System.Net;
using System.Text;
using System.Xml;

namespace ServidorNFSe
{
    class Program
    {
        const string Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        const string Abrasf = "http://nfse.abrasf.org.br";

        static void Main(string[] args)
        {
            HttpListener servidor = new HttpListener();
            servidor.Prefixes.Add(args[0]);
            servidor.Start();
            Console.WriteLine("Servidor NFS-e de teste em " + args[0]);

            while (true)
            {
                HttpListenerContext contexto = servidor.GetContext();
                string resposta;
                try
                {
                    XmlDocument requisicao = new XmlDocument();
                    requisicao.Load(contexto.Request.InputStream);
                    XmlElement pedido = (XmlElement)requisicao.GetElementsByTagName("Body", Soap)[0].FirstChild;
                    string operacao = pedido.LocalName.Substring(0, pedido.LocalName.Length - "Request".Length);

                    XmlDocument recebido = new XmlDocument();
                    recebido.AppendChild(recebido.CreateElement("Recebido"));
                    recebido.DocumentElement.AppendChild(recebido.CreateElement("Operacao")).InnerText = operacao;
                    recebido.DocumentElement.AppendChild(recebido.CreateElement("nfseDadosMsg")).InnerText = pedido["nfseDadosMsg", Abrasf].InnerText;

                    XmlDocument envelope = new XmlDocument();
                    XmlElement corpo = (XmlElement)envelope.AppendChild(envelope.CreateElement("soap", "Envelope", Soap)).AppendChild(envelope.CreateElement("soap", "Body", Soap));
                    corpo.AppendChild(envelope.CreateElement(operacao + "Response", Abrasf)).AppendChild(envelope.CreateElement("outputXML", Abrasf)).InnerText = recebido.OuterXml;
                    resposta = envelope.OuterXml;
                    contexto.Response.ContentType = "text/xml; charset=utf-8";
                }
                catch (Exception caught)
                {
                    // Errors get status 500 with the bare exception text in this stub, not the
                    // soap:Fault envelope SOAP 1.1 prescribes for faults.
                    contexto.Response.StatusCode = 500;
                    resposta = caught.Message;
                }

                byte[] bytes = Encoding.UTF8.GetBytes(resposta);
                contexto.Response.OutputStream.Write(bytes, 0, bytes.Length);
                contexto.Response.Close();
            }
        }
    }
}
