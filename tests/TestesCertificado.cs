/*
 * Checks Certificado.BuscaNome: a known subject finds the same certificate by thumbprint, and an
 * unknown one gives a certificate with a zero handle rather than null.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using DalraLin;
using Xunit;

namespace Testes
{
    public class TestesCertificado
    {
        [Fact]
        public void BuscaNomeEncontraPeloSubject()
        {
            X509Certificate2 teste = Auxiliar.CertificadoTeste();

            Assert.Equal(teste.Thumbprint, new Certificado().BuscaNome(teste.Subject).Thumbprint);
        }

        [Fact]
        public void BuscaNomeDesconhecidoDevolveCertificadoVazio()
        {
            Assert.Equal(IntPtr.Zero, new Certificado().BuscaNome("CN=Inexistente").Handle);
        }
    }
}
