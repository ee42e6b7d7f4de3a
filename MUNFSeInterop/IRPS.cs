/*
 * Declares the IDispatch-only COM interface for an RPS record, exposing its number, series and
 * issue date as read-write properties.
 */
using System;
using System.Runtime.InteropServices;

namespace MUNFSeInterop
{
    [Guid("5C242D30-73E0-46ab-8852-22DA89DCF1AB"),
    InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IRPS
    {
        [DispId(1)]
        int Numero { get; set; }

        [DispId(2)]
        string Serie { get; set; }

        [DispId(3)]
        DateTime Emissao { get; set; }
    }
}
