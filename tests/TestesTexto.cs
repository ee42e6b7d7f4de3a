/*
 * Checks RemoverAcentos (trims, removes accents, º becomes a space, empty gives null) and
 * Utf16ToUtf8, which returns each UTF-8 byte as one character, so ç becomes Ã§.
 */
using DalraLin;
using Xunit;

namespace Testes
{
    public class TestesTexto
    {
        [Fact]
        public void RemoverAcentos()
        {
            Assert.Equal("Acao e AGUA no Ceu, n 1", AssinaturaDigital.RemoverAcentos(" Ação é ÁGUA nö Céu, nº1 "));
            Assert.Null(AssinaturaDigital.RemoverAcentos(""));
        }

        [Fact]
        public void Utf16ToUtf8DevolveOsBytesUtf8ComoCaracteres()
        {
            Assert.Equal("aÃ§Ã£o", AssinaturaDigital.Utf16ToUtf8("ação"));
        }
    }
}
