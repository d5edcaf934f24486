/*
 * Holds a currency's gender flag and three word forms each for senior and junior units.
 */
namespace MileRo.Support
{
    internal struct CurrencyInfo
    {
        public bool male;    //true-muzh, false-zhen

        public string seniorOne;
        public string seniorTwo;
        public string seniorFive;

        public string juniorOne;
        public string juniorTwo;
        public string juniorFive;
    };
}
