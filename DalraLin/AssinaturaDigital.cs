/*
 * Signs XML with an XML-DSig enveloped signature, using a certificate from the current user's
 * personal store, and provides two text helpers. Assinar signs the single element with a given tag
 * name and references it by its Id attribute. AssinarDocumento strips accents and signs the whole
 * document. Both methods use the caller's certificate only for its serial number and look it up
 * again in the store to reach its private key. They report an integer code and a message, and keep
 * the signed document for the read-only properties.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Text.RegularExpressions;
using System.Text;
using System;

namespace DalraLin
{
    public class AssinaturaDigital
    {
        /// <summary>
        /// Each signing call resets this to the success text, and a failing step overwrites it; it
        /// is read through mensagemResultado.
        /// </summary>
        private string msgResultado;
        /// <summary>
        /// Only a successful signing sets this, so after a failed call it still holds an earlier
        /// result, or null if no call has succeeded.
        /// </summary>
        private XmlDocument XMLDoc;

        /// <summary>
        /// Returns 0 on success, 1 if opening or searching the store throws, 2 if no certificate
        /// has the serial, 3 if loading or the tag lookup throws, 4 if the tag is absent, 5 if it
        /// occurs more than once, and 7 if building the signature throws.
        /// </summary>
        public int Assinar(string XMLString, string tagAssinar, X509Certificate2 X509Cert)
        {
            int flagErro = 0;
            msgResultado = "Assinatura realizada com sucesso";

            try
            {
                string serNumCert = "";
                // With no certificate the serial stays empty, and the store search runs with that
                // empty value.
                if (X509Cert != null)
                {
                    serNumCert = X509Cert.SerialNumber;
                }
                X509Certificate2 certificado = new X509Certificate2();
                X509Store st = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                st.Open(OpenFlags.OpenExistingOnly);
                X509Certificate2Collection certificados = st.Certificates;
                // Only the serial number is compared, and validOnly false lets unvalidated
                // certificates match; the first match supplies the private key.
                X509Certificate2Collection certificadosFiltro = certificados.Find(X509FindType.FindBySerialNumber, serNumCert, false);
                if (certificadosFiltro.Count == 0)
                {
                    flagErro = 2;
                    msgResultado = "Problemas no certificado digital";
                }
                else
                {
                    certificado = certificadosFiltro[0];

                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.PreserveWhitespace = false;
                    // With no resolver, LoadXml does not fetch external DTDs or entities
                    // referenced by the input.
                    xmlDocument.XmlResolver = null;

                    try
                    {
                        xmlDocument.LoadXml(XMLString);
                        // Exactly one element with this name is required, because the reference
                        // below points at that one element's Id.
                        int elementoEncontrado = xmlDocument.GetElementsByTagName(tagAssinar).Count;
                        if (elementoEncontrado == 0)
                        {
                            flagErro = 4;
                            msgResultado = "A tag de assinatura " + tagAssinar.Trim() + " inexiste";
                        }
                        else if (elementoEncontrado > 1)
                        {
                            flagErro = 5;
                            msgResultado = "A tag de assinatura " + tagAssinar.Trim() + " não é unica";
                        }
                        else
                        {
                            try
                            {
                                SignedXml signedXML = new SignedXml(xmlDocument);
                                signedXML.SigningKey = certificado.PrivateKey;

                                Reference referencia = new Reference();
                                // The scan looks for an attribute named exactly Id. For Id="NFe35"
                                // the reference URI becomes "#NFe35". Without such an attribute
                                // the URI keeps the Reference default.
                                XmlAttributeCollection atributos = xmlDocument.GetElementsByTagName(tagAssinar).Item(0).Attributes;
                                foreach (XmlAttribute atributo in atributos)
                                {
                                    if (atributo.Name == "Id")
                                    {
                                        referencia.Uri = "#" + atributo.InnerText;
                                    }
                                }

                                // The enveloped transform leaves the Signature element out of the
                                // digest, so appending it afterwards does not change the hashed
                                // content. C14N then canonicalizes the node before hashing.
                                XmlDsigEnvelopedSignatureTransform env = new XmlDsigEnvelopedSignatureTransform();
                                referencia.AddTransform(env);
                                XmlDsigC14NTransform c14n = new XmlDsigC14NTransform();
                                referencia.AddTransform(c14n);
                                signedXML.AddReference(referencia);

                                KeyInfo keyInfo = new KeyInfo();
                                keyInfo.AddClause(new KeyInfoX509Data(certificado));
                                signedXML.KeyInfo = keyInfo;
                                signedXML.ComputeSignature();

                                XmlElement xmlDigitalSignature = signedXML.GetXml();
                                // The Signature element is appended as the last child of the root
                                // element, not inside the signed element.
                                xmlDocument.DocumentElement.AppendChild(xmlDocument.ImportNode(xmlDigitalSignature, true));

                                XMLDoc = xmlDocument;
                            }
                            catch (Exception caught)
                            {
                                flagErro = 7;
                                msgResultado = "Erro: Ao assinar o documento - " + caught.Message;
                            }
                        }
                    }
                    catch (Exception caught)
                    {
                        // The inner block catches its own exceptions as code 7, so code 3 comes
                        // only from LoadXml or the tag lookup.
                        flagErro = 3;
                        msgResultado = "Erro: XML mal formado - " + caught.Message;
                    }
                }
            }
            catch (Exception caught)
            {
                flagErro = 1;
                msgResultado = "Erro: Problema ao acessar o certificado digital" + caught.Message;
            }
            return flagErro;
        }




        /// <summary>
        /// Returns the same codes as Assinar except 3, 4 and 5. Here a load failure is reported as
        /// 7, because one try covers both loading and signing.
        /// </summary>
        public int AssinarDocumento(string XMLString, X509Certificate2 X509Cert)
        {
            int flagErro = 0;
            msgResultado = "Assinatura realizada com sucesso";

            try
            {
                string serNumCert = "";
                if (X509Cert != null)
                {
                    serNumCert = X509Cert.SerialNumber;
                }
                X509Certificate2 certificado = new X509Certificate2();
                X509Store st = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                st.Open(OpenFlags.OpenExistingOnly);
                X509Certificate2Collection certificados = st.Certificates;
                X509Certificate2Collection certificadosFiltro = certificados.Find(X509FindType.FindBySerialNumber, serNumCert, false);
                if (certificadosFiltro.Count == 0)
                {
                    flagErro = 2;
                    msgResultado = "Problemas no certificado digital";
                }
                else
                {
                    certificado = certificadosFiltro[0];

                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.PreserveWhitespace = false;
                    xmlDocument.XmlResolver = null;

                    try
                    {
                        // The signed document is the accent-stripped text, not the caller's input.
                        // An empty string becomes null here, and LoadXml then throws, giving code
                        // 7.
                        XMLString = RemoverAcentos(XMLString);
                        xmlDocument.LoadXml(XMLString);

                        SignedXml signedXML = new SignedXml(xmlDocument);
                        signedXML.SigningKey = certificado.PrivateKey;

                        Reference referencia = new Reference();
                        // An empty URI references the whole document, so no Id attribute is
                        // needed. Only the enveloped transform is added here.
                        referencia.Uri = "";
                        XmlDsigEnvelopedSignatureTransform env = new XmlDsigEnvelopedSignatureTransform();
                        referencia.AddTransform(env);

                        signedXML.AddReference(referencia);

                        KeyInfo keyInfo = new KeyInfo();
                        keyInfo.AddClause(new KeyInfoX509Data(certificado));
                        signedXML.KeyInfo = keyInfo;
                        signedXML.ComputeSignature();

                        XmlElement xmlDigitalSignature = signedXML.GetXml();
                        xmlDocument.DocumentElement.AppendChild(xmlDocument.ImportNode(xmlDigitalSignature, true));

                        XMLDoc = xmlDocument;
                    }
                    catch (Exception caught)
                    {
                        flagErro = 7;
                        msgResultado = "Erro: Ao assinar o documento - " + caught.Message;
                    }
                }
            }
            catch (Exception caught)
            {
                flagErro = 1;
                msgResultado = "Erro: Problema ao acessar o certificado digital" + caught.Message;
            }
            return flagErro;
        }


        /// <summary>
        /// Returns null, not an empty string, for null or empty input. Otherwise it trims the text,
        /// replaces accented vowels with plain letters of the same case, ç/Ç with c/C, and º and °
        /// with a space. For example, "Ação nº 5" becomes "Acao n  5".
        /// </summary>
        public static string RemoverAcentos(string texto)
        {
            if (string.IsNullOrEmpty(texto))
            {
                return null;
            }

            texto = texto.Trim();

            Regex substituirA = new Regex("[áàäâã]", RegexOptions.Compiled);
            Regex substituirA2 = new Regex("[ÁÀÄÂÃ]", RegexOptions.Compiled);
            Regex substituirE = new Regex("[éèëê]", RegexOptions.Compiled);
            Regex substituirE2 = new Regex("[ÉÈËÊ]", RegexOptions.Compiled);
            Regex substituirI = new Regex("[íìïî]", RegexOptions.Compiled);
            Regex substituirI2 = new Regex("[ÍÌÏÎ]", RegexOptions.Compiled);
            Regex substituirO = new Regex("[óòöôõ]", RegexOptions.Compiled);
            Regex substituirO2 = new Regex("[ÓÒÖÔÕ]", RegexOptions.Compiled);
            Regex substituirU = new Regex("[úùüû]", RegexOptions.Compiled);
            Regex substituirU2 = new Regex("[ÚÙÜÛ]", RegexOptions.Compiled);

            texto = substituirA.Replace(texto, "a");
            texto = substituirA2.Replace(texto, "A");
            texto = substituirE.Replace(texto, "e");
            texto = substituirE2.Replace(texto, "E");
            texto = substituirI.Replace(texto, "i");
            texto = substituirI2.Replace(texto, "I");
            texto = substituirO.Replace(texto, "o");
            texto = substituirO2.Replace(texto, "O");
            texto = substituirU.Replace(texto, "u");
            texto = substituirU2.Replace(texto, "U");
            texto = texto.Replace("ç", "c");
            texto = texto.Replace("Ç", "C");
            texto = texto.Replace("º", " ");
            texto = texto.Replace("°", " ");

            return texto;
        }

        /// <summary>
        /// Returns one char per UTF-8 byte, each holding a value from 0 to 255. BitConverter.ToChar
        /// reads the two-byte buffer in machine byte order, so on a little-endian machine é (bytes
        /// C3 A9) becomes U+00C3 followed by U+00A9.
        /// </summary>
        public static string Utf16ToUtf8(string utf16String)
        {
            // Get UTF16 bytes and convert UTF16 bytes to UTF8 bytes
            string result = string.Empty;

            byte[] utf16Bytes = System.Text.Encoding.Unicode.GetBytes(utf16String);
            byte[] utf8Bytes = System.Text.Encoding.Convert(System.Text.Encoding.Unicode, System.Text.Encoding.UTF8, utf16Bytes);

            //Return UTF8 bytes as ANSI string
            for (int i = 0; i < utf8Bytes.Length; i++)
            {
                byte[] bytes = new byte[2];
                bytes[0] = utf8Bytes[i];
                char chars = System.BitConverter.ToChar(bytes, 0);
                result += chars;
            }

            return result;
        }

        public XmlDocument XMLDocAssinado
        {
            get { return this.XMLDoc; }
        }

        /// <summary>
        /// Reads XMLDoc.OuterXml, so it throws NullReferenceException until a signing call has
        /// succeeded.
        /// </summary>
        public string XMLStringAssinado
        {
            get { return (this.XMLDoc.OuterXml); }
        }

        public string mensagemResultado
        {
            get { return (this.msgResultado); }
        }
    }
}
