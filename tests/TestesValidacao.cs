/*
 * Validates the sample lot against its schema through ValidarXML. The sample passes, and renaming
 * Cnpj to Cpf gives ErroValidacaoXml with the element name and its line and position. A missing
 * schema file gives Falha.
 */
using System.IO;
using MUNFSeInterop;
using Xunit;

namespace Testes
{
    public class TestesValidacao
    {
        static readonly string Exemplo = File.ReadAllText(Auxiliar.Caminho("lote.xml"));
        static readonly string Schema = Auxiliar.Caminho("lote.xsd");

        [Fact]
        public void ValidarXMLAceitaOExemplo()
        {
            Retorno codRetorno;
            new MUNFSeInterop.MUNFSeInterop().ValidarXML(Exemplo, Schema, out codRetorno);

            Assert.Equal(Retorno.Sucesso, codRetorno);
        }

        [Fact]
        public void ValidarXMLComElementoErradoApontaOErro()
        {
            Retorno codRetorno;
            // Replacing "Cnpj>" changes both the opening and closing tags, so the XML stays
            // well-formed and only the schema check fails.
            string resultado = new MUNFSeInterop.MUNFSeInterop().ValidarXML(Exemplo.Replace("Cnpj>", "Cpf>"), Schema, out codRetorno);

            Assert.Equal(Retorno.ErroValidacaoXml, codRetorno);
            Assert.Contains("Linha 5, posição 6", resultado);
            Assert.Contains("Cpf", resultado);
        }

        [Fact]
        public void ValidarXMLSemSchemaFalha()
        {
            Retorno codRetorno;
            new MUNFSeInterop.MUNFSeInterop().ValidarXML(Exemplo, Auxiliar.Caminho("inexistente.xsd"), out codRetorno);

            Assert.Equal(Retorno.Falha, codRetorno);
        }
    }
}
