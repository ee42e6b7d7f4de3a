/*
 * Stores one RPS record's number, series and issue date in private fields; the members are
 * implemented explicitly, so C# code reaches them only through an IRPS reference.
 */
using System;
using System.Runtime.InteropServices;

namespace MUNFSeInterop
{
    [
    ClassInterface(ClassInterfaceType.None),
    Guid("52D02073-4EFF-4a51-A6B1-FAFFBBBAFF4C")
    ]
    public class RPS: IRPS
    {
        private Int32 pNumero;
        private string pSerie;
        private DateTime pEmissao;

        /// <summary>
        /// The DispId values match those declared on IRPS, so late-bound callers reach the same
        /// property for each dispatch number.
        /// </summary>
        [DispId(1)]
        int IRPS.Numero
        {
            get { return pNumero; }
            set { pNumero = value; }
        }

        [DispId(2)]
        string IRPS.Serie
        {
            get { return pSerie; }
            set { pSerie = value; }
        }

        [DispId(3)]
        DateTime IRPS.Emissao
        {
            get { return pEmissao; }
            set { pEmissao = value; }
        }

    }
}
