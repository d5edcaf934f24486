using System.Collections.Generic;

namespace MileRo.Support
{
    /// <summary>
    /// Назви валют для суми прописом, по одній CurrencyInfo на код валюти
    /// </summary>
    public static class RusCurrency
    {
        internal static readonly Dictionary<string, CurrencyInfo> Currencies = new Dictionary<string, CurrencyInfo>();

        /// <summary>
        /// Registers the word forms of a currency; a code registered again takes the new forms.
        /// </summary>
        public static void Register(string code, bool male, string seniorOne, string seniorTwo, string seniorFive,
                                    string juniorOne, string juniorTwo, string juniorFive)
        {
            CurrencyInfo info = new CurrencyInfo();
            info.male = male;
            info.seniorOne = seniorOne;
            info.seniorTwo = seniorTwo;
            info.seniorFive = seniorFive;
            info.juniorOne = juniorOne;
            info.juniorTwo = juniorTwo;
            info.juniorFive = juniorFive;
            lock (Currencies)
                Currencies[code] = info;
        }
    }
}
