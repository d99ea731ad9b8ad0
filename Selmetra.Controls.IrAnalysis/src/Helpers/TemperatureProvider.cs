/*
 * An IFormatProvider that returns itself for every format type, while each read of Format picks
 * one of four letter codes at random.
 */
using System;

namespace Selmetra.Controls.IrAnalysis.Helpers
{
    public class TemperatureProvider : IFormatProvider
    {
        Random rnd = new Random();
        string[] fmtStrings = { "C", "G", "F", "K" };

        #region IFormatProvider Members

        public object GetFormat(Type formatType) => this;

        #endregion

        public string Format => fmtStrings[rnd.Next(0, fmtStrings.Length)];
    }
}
