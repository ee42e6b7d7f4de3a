using System;
using System.Runtime.InteropServices;

namespace MUNFSeInterop
{
    ///
    /// <summary>
    /// Interface para as funcionalidades das Notas Fiscais de Serviço eletrônicas.
    /// </summary>
    [Guid("06E73377-2D8C-4051-8FD6-CAE38505D654"),
    InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IMUNFSeInterop
    {
        # region -->> Métodos

        ///
        /// <summary>
        /// Método para selecionar o certificado.
        /// </summary>
        /// <param name="CodigoCertificado">Codigo do certificado.</param>
        [DispId(1)]
        string SelecionarCertificado(string CodigoCertificado);

        ///
        /// <summary>
        /// Metodo para validar o XML contra seu respectivo schema.
        /// </summary>
        /// <param name="conteudoXML">Conteudo do xml.</param>
        /// <param name="diretorioSchemas">Diretorio correto referente ao arquivo de schema.</param>
        [DispId(11)]
        string ValidarXML(string conteudoXML, string diretorioSchemas, out Retorno codRetorno);
        
        ///
        /// <summary>
        /// Metodo para assinar o documento com o certificado digital.
        /// </summary>
        /// <param name="conteudoXML">Conteudo do xml a ser assinado.</param>
        /// <param name="serial">Numero do certificado selecionado para realizar o processo de assinatura do documento.</param>
        [DispId(12)]
        string AssinarXML(string conteudoXML, string serial, string tagAssinar);

        ///
        /// <summary>
        /// Metodo para realizar a chamada na classe responsavel por realizar a requisicao no webservice.
        /// </summary>
        /// <param name="servico">Serviço desejado</param>
        /// <param name="URLWebServices">Url dos webservices.</param>
        /// <param name="cabecalhoXML">Conteudo do cabecalho do xml a ser enviado.</param>
        /// <param name="conteudoXMLAssinado">Conteudo do xml assinado a ser enviado em modo de requisicao.</param>
        /// <param name="proxy_server">Endereço do servidor proxy</param>
        /// <param name="proxy_port">Porta do servidor proxy a ser utilizada.</param>
        /// <param name="proxy_user">Usuario de conexao com o proxy server.</param>
        /// <param name="proxy_pwd">Senha do usuario de conexao com o proxy server.</param>
        /// <param name="proxy_domain">Dominio do usuario com o proxy server.</param>
        /// <param name="codRetorno">Retorno  do metodo</param>
        [DispId(13)]
        string EnviarRequisicao(TipoServico servico, string URLWebServices, string cabecalhoXML, string conteudoXMLAssinado, string proxy_server, string proxy_port, string proxy_user, string proxy_pwd, string proxy_domain, out Retorno codRetorno);

        /// <summary>
        /// Dispose carries no DispId, so its dispatch identifier is assigned by the runtime rather
        /// than fixed here. Late-bound callers should resolve it by name instead of relying on a
        /// number.
        /// </summary>
        void Dispose();

        #endregion

        #region -->> Propriedades

        /// <summary>
        /// Properties use DispIds 21 to 25, kept apart from the method IDs 1 and 11 to 13. This
        /// interface is IDispatch-only and its GUID identifies it to registered COM clients, so
        /// changing or reusing any ID or the GUID breaks callers that cached them.
        /// </summary>
        [DispId(21)]
        string Url { get; set; }

        [DispId(22)]
        string Municipio { get; set; }
        
        [DispId(23)]
        string XmlCabecalho { get; set; }

        [DispId(24)]
        string XmlDados { get; set; }
               
        [DispId(25)]
        string SerialCertificado { get; set; }
        #endregion
    }
}
