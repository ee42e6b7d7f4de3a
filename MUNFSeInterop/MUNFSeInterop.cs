using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;

namespace MUNFSeInterop
{
    #region Enumeradores

    /// <summary>
    /// These numeric values cross the COM boundary, so renumbering changes what hosts receive.
    /// </summary>
    public enum Retorno
    {
        Sucesso = 0,
        Falha = 1,
        ErroValidacaoXml = 2
    }

    /// <summary>
    /// The values index RequisicaoWebService.Operacoes, so order and numbering must match that
    /// array. A new member needs an entry at the same position.
    /// </summary>
    public enum TipoServico
    {
        RECEPCAO_PROCESSAMENTO_LOTE_RPS = 0,
        GERACAO_NFSE = 1,
        CONSULTA_SITUACAO_LOTE_RPS = 2,
        CONSULTA_NFSE_POR_RPS = 3,
        CONSULTA_LOTE_RPS = 4,
        CONSULTA_NFSE = 5,
        CANCELAMENTO_NFSE = 6
    };

    #endregion

    /// <summary>
    /// The fixed GUID and ProgId identify this class to registered COM hosts.
    /// ClassInterfaceType.None exposes members only through IMUNFSeInterop.
    /// </summary>
    [
    Guid("30D7F037-13F5-4c22-B473-F01DC128C93C"),
    ProgId("DalraLin"),
    ClassInterface(ClassInterfaceType.None)
    ]
    public class MUNFSeInterop: IMUNFSeInterop
    {

        # region -->> Atributos

        private string _Url;
        private string _XmlCabecalho;
        private string _XmlDados;
        private string _Municipio;
        private string _SerialCertificado;

        private List<RPS> pRPS = new List<RPS>();

        #endregion

        # region -->> Construtor

        ///
        /// <summary>
        /// Construtor padrao da classe.
        /// </summary>
        public MUNFSeInterop()
        {
        }

        #endregion

        # region -->> Metodos Publicos

        ///
        /// <summary>
        /// Metodo para selecionar o certificado.
        /// </summary>
        /// <param name="CodigoCertificado">Codigo do certificado.</param>
        public string SelecionarCertificado(string CodigoCertificado)
        {
            // The chosen serial is also kept in SerialCertificado; an error gives an empty string.
            SerialCertificado = DalraLin.Certificado.SelecionarCertificado();
            return SerialCertificado;
        }

        ///
        /// <summary>
        /// Metodo para validar o XML contra seu respectivo schema.
        /// </summary>
        /// <param name="conteudoXML">Conteudo do xml.</param>
        /// <param name="diretorioSchemas">Nome correto referente ao arquivo de schema.</param>
        public string ValidarXML(string conteudoXML, string diretorioSchemas, out Retorno codRetorno)
        {
            codRetorno = Retorno.Sucesso;
            string errosValidacao = "";

            try
            {
                XmlReaderSettings configuracao = new XmlReaderSettings();
                configuracao.ValidationType = ValidationType.Schema;
                // A null namespace takes the target namespace declared in the schema.
                // diretorioSchemas must name one schema file, not a folder.
                configuracao.Schemas.Add(null, diretorioSchemas);
                // The handler collects every validation error so reading goes on to the end;
                // without a handler, the first error would throw.
                configuracao.ValidationEventHandler += (sender, e) =>
                {
                    errosValidacao += "Linha " + e.Exception.LineNumber + ", posição " + e.Exception.LinePosition + ": " + e.Message + Environment.NewLine;
                };

                using (XmlReader leitor = XmlReader.Create(new StringReader(conteudoXML), configuracao))
                {
                    // Reading to the end is what drives validation, so the loop body stays empty.
                    while (leitor.Read())
                    {
                    }
                }
            }
            catch (Exception caught)
            {
                // Malformed XML or an unreadable schema throw and give Falha; schema violations
                // give ErroValidacaoXml instead.
                codRetorno = Retorno.Falha;
                return "Erro: Ao validar o XML - " + caught.Message;
            }

            if (errosValidacao != "")
            {
                codRetorno = Retorno.ErroValidacaoXml;
                return "Erro: XML inválido segundo o schema" + Environment.NewLine + errosValidacao;
            }
            return "Validação realizada com sucesso";
        }

        ///
        /// <summary>
        /// Metodo para assinar o documento com o certificado digital.
        /// </summary>
        /// <param name="conteudoXML">Conteudo do xml a ser assinado.</param>
        /// <param name="serial">Numero do certificado selecionado para realizar o processo de assinatura do documento.</param>
        public string AssinarXML(string conteudoXML, string serial, string tagAssinar)
        {
            DalraLin.AssinaturaDigital assinatura = new DalraLin.AssinaturaDigital();
            DalraLin.Certificado cert = new DalraLin.Certificado();
            // An empty serial opens the selection dialog.
            System.Security.Cryptography.X509Certificates.X509Certificate2 certificadoX509 = cert.BuscaNroSerie(serial);
            // Accents are stripped before signing. Both success and failure return a string, and
            // only its content tells the signed XML apart from an error message.
            if (assinatura.Assinar(DalraLin.AssinaturaDigital.RemoverAcentos(conteudoXML), tagAssinar, certificadoX509) != 0)
            {
                return assinatura.mensagemResultado;
            }

            
            return assinatura.XMLStringAssinado;
        }

        ///
        /// <summary>
        /// Metodo para realizar a chamada na classe responsavel por realizar a requisicao no webservice.
        /// </summary>
        /// <param name="servico">Serviço desejado</param>
        /// <param name="URLWebServices">Url dos webservices.</param>
        /// <param name="cabecalhoXML">Conteudo do cabecalho do xml a ser enviado.</param>
        /// <param name="conteudoXMLAssinado">Conteudo do xml assinado a ser enviado em modo de requisicao.</param>
        /// <param name="proxy_server">Endereco do servidor proxy</param>
        /// <param name="proxy_port">Porta do servidor proxy a ser utilizada.</param>
        /// <param name="proxy_user">Usuario de conexao com o proxy server.</param>
        /// <param name="proxy_pwd">Senha do usuario de conexao com o proxy server.</param>
        /// <param name="proxy_domain">Dominio do usuario com o proxy server.</param>
        /// <param name="codRetorno">Codigo de retorno de sucesso ou falha.</param>
        public string EnviarRequisicao(TipoServico servico, string URLWebServices, string cabecalhoXML, string conteudoXMLAssinado, string proxy_server, string proxy_port, string proxy_user, string proxy_pwd, string proxy_domain, out Retorno codRetorno)
        {
            RequisicaoWebService requisicao = new RequisicaoWebService();
            return requisicao.Enviar(servico, URLWebServices, cabecalhoXML, conteudoXMLAssinado, proxy_server, proxy_port, proxy_user, proxy_pwd, proxy_domain, out codRetorno);
        }

        public void Dispose()
        {
        }

        #endregion

        # region -->> Propriedades

        public string Url
        {
            get { return _Url; }
            set { _Url = value; }
        }

        public string Municipio
        {
            get { return _Municipio; }
            set { _Municipio = value; }
        }

        public string XmlCabecalho
        {
            get { return _XmlCabecalho; }
            set { _XmlCabecalho = value; }
        }

        public string XmlDados
        {
            get { return _XmlDados; }
            set { _XmlDados = value; }
        }

        public string SerialCertificado
        {
            get { return _SerialCertificado; }
            set { _SerialCertificado = value; }
        }

        public List<RPS> RPS
        {
            get { return pRPS; }
            set { pRPS = value; }
        }

        #endregion
    }
}
