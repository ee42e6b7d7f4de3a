/*
 * Finds a signing certificate in the current user's personal store. It does this either by letting
 * the user pick one in the certificate selection dialog, or by matching a subject distinguished
 * name or a serial number. Every method first narrows the store to certificates valid at the
 * current time that have the digital-signature key usage. Exceptions are caught and written to the
 * console instead of being thrown. The search methods return an empty certificate object when
 * nothing is found, and SelecionarCertificado returns an empty string when an exception occurs.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography;

namespace DalraLin
{
    public class Certificado
    {
        // Selecionar certificado e tratar o erro caso o cliente não selecione o certificado
        public static string SelecionarCertificado()
        {
            // This starts as an empty certificate, and a dialog selection replaces it. The caller
            // only ever sees its serial number.
            X509Certificate2 certificado = new X509Certificate2();
            try
            {
                X509Store store = new X509Store("MY", StoreLocation.CurrentUser);
                store.Open(OpenFlags.OpenExistingOnly);
                X509Certificate2Collection certificados = store.Certificates;
                // The first Find keeps certificates whose validity period covers the current time.
                // The second keeps those allowing digital signatures. With validOnly false, no
                // chain is built.
                X509Certificate2Collection certificadosValidos = certificados.Find(X509FindType.FindByTimeValid, DateTime.Now, false);                               // Válidos
                X509Certificate2Collection certificadosAssinatura = certificadosValidos.Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, false);
                // SingleSelection lets the user pick at most one certificate, and cancelling gives
                // an empty collection.
                X509Certificate2Collection certificadosEscolhidos = X509Certificate2UI.SelectFromCollection(certificadosAssinatura, "Certificado(s) Digital(is) disponível(is)",
                                                            "Selecione o Certificado Digital para uso no aplicativo", X509SelectionFlag.SingleSelection);
                if (certificadosEscolhidos.Count == 0)
                {
                    certificado.Reset();
                    Console.WriteLine("Nenhum certificado escolhido");
                }
                else
                {
                    certificado = certificadosEscolhidos[0];
                }
                store.Close();

                // The caller receives the serial number, not the certificate, as a hexadecimal
                // string in the form that FindBySerialNumber accepts.
                return (certificado.SerialNumber);
            }
            catch (Exception caught)
            {
                Console.WriteLine(caught.Message);
                return ("");
            }
        }

        // Buscar o certificado pelo nome distinto do subject do certificado
        // Caso o nome esteja vazio exibir os certificados para selecionar
        public X509Certificate2 BuscaNome(string Nome)
        {
            // Returned as it is when nothing matches or an exception occurs, so callers get an
            // object without certificate data rather than null.
            X509Certificate2 certificado = new X509Certificate2();

            try
            {
                X509Store store = new X509Store("MY", StoreLocation.CurrentUser);
                store.Open(OpenFlags.OpenExistingOnly);
                X509Certificate2Collection certificados = store.Certificates;
                X509Certificate2Collection certificadosValidos = certificados.Find(X509FindType.FindByTimeValid, DateTime.Now, false);                               // Válidos
                X509Certificate2Collection certificadosAssinatura = certificadosValidos.Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, false);
                // Only the exact empty string opens the dialog. Any other value, including
                // whitespace, is searched as a subject distinguished name.
                if (Nome == "")
                {
                    X509Certificate2Collection certificadosEscolhidos = X509Certificate2UI.SelectFromCollection(certificadosAssinatura, "Certificado(s) Digital(is) disponível(is)",
                                                                "Selecione o Certificado Digital para uso no aplicativo", X509SelectionFlag.SingleSelection);
                    if (certificadosEscolhidos.Count == 0)
                    {
                        certificado.Reset();
                        Console.WriteLine("Nenhum certificado escolhido");
                    }
                    else
                    {
                        certificado = certificadosEscolhidos[0];
                    }
                }
                else
                {
                    // The name is compared with the complete subject distinguished name, such as
                    // "CN=Name, O=Org, C=BR", not only the common name. The first match is
                    // returned.
                    X509Certificate2Collection certificadosEncontrados = certificadosAssinatura.Find(X509FindType.FindBySubjectDistinguishedName, Nome, false);
                    if (certificadosEncontrados.Count == 0)
                    {
                        Console.WriteLine("Nenhum certificado válido foi encontrado com o nome informado: " + Nome);
                        certificado.Reset();
                    }
                    else
                    {
                        certificado = certificadosEncontrados[0];
                    }
                }
                store.Close();

                return (certificado);
            }
            catch (Exception caught)
            {
                Console.WriteLine(caught.Message);
                return (certificado);
            }
        }

        // Buscar o certificado pelo número de série
        // Caso o número de série esteja vazio exibir os certificados para selecionar
        public X509Certificate2 BuscaNroSerie(string NroSerie)
        {
            // Same pattern as BuscaNome: an empty certificate is returned on no match, on
            // cancelled selection or on an exception.
            X509Certificate2 certificado = new X509Certificate2();

            try
            {
                X509Store store = new X509Store("MY", StoreLocation.CurrentUser);
                store.Open(OpenFlags.OpenExistingOnly);
                X509Certificate2Collection certificados = store.Certificates;
                // Unlike BuscaNome, validOnly is true here, so Find also keeps only certificates
                // that pass chain validation. A certificate that fits the time and key-usage
                // filters can still be excluded.
                X509Certificate2Collection certificadosValidos = certificados.Find(X509FindType.FindByTimeValid, DateTime.Now, true);                               // Válidos
                X509Certificate2Collection certificadosAssinatura = certificadosValidos.Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, true);
                // An empty serial opens the dialog. Any other value is matched against the
                // filtered set, again with validOnly true.
                if (NroSerie == "")
                {
                    X509Certificate2Collection certificadosEscolhidos = X509Certificate2UI.SelectFromCollection(certificadosAssinatura, "Certificados Digitais",
                                                                "Selecione o Certificado Digital para uso no aplicativo", X509SelectionFlag.SingleSelection);
                    if (certificadosEscolhidos.Count == 0)
                    {
                        certificado.Reset();
                        Console.WriteLine("Nenhum certificado válido foi encontrado com o número de série informado: " + NroSerie);
                    }
                    else
                    {
                        certificado = certificadosEscolhidos[0];
                    }
                }
                else
                {
                    // Expects the hexadecimal form returned by X509Certificate2.SerialNumber, such
                    // as the value SelecionarCertificado gives. The first match is returned.
                    X509Certificate2Collection certificadosEncontrados = certificadosAssinatura.Find(X509FindType.FindBySerialNumber, NroSerie, true);
                    if (certificadosEncontrados.Count == 0)
                    {
                        certificado.Reset();
                        Console.WriteLine("Nenhum certificado válido foi encontrado com o número de série informado: " + NroSerie);
                    }
                    else
                    {
                        certificado = certificadosEncontrados[0];
                    }
                }
                store.Close();

                return (certificado);
            }
            catch (Exception caught)
            {
                Console.WriteLine(caught.Message);
                return (certificado);
            }
        }
    }
}
