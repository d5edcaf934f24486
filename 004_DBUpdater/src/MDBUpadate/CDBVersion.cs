/*
 * Parses dotted version strings into three integers and compares them part by part, most
 * significant first; CFileListMaker uses IsNewerVersion to choose which packages to run.
 */
using System;

namespace DBUpdater.MDBUpadate
{
    class CDBVersion
    {
        private int nFirstValue = 0;
        private int nSecondValue = 0;
        private int nThirdValue = 0;

        /// <summary>
        /// True only when the candidate is strictly higher. "1.2.0" against "1.1.9" gives true at
        /// the second part, and equal versions give false.
        /// </summary>
        public static bool IsNewerVersion(string strDBVersionCandidate, string strDBVersionCurrent)
        {
            CDBVersion dbCan = new CDBVersion(strDBVersionCandidate);
            CDBVersion dbCur = new CDBVersion(strDBVersionCurrent);
            if (dbCan.FirstValue != dbCur.FirstValue)
                return dbCan.FirstValue > dbCur.FirstValue;
            if (dbCan.SecondValue != dbCur.SecondValue)
                return dbCan.SecondValue > dbCur.SecondValue;
            if (dbCan.ThirdValue > dbCur.ThirdValue)
                return true;
            return false;
        }

        /// <summary>
        /// Private, so instances exist only inside IsNewerVersion.
        /// </summary>
        private CDBVersion(string str)
        {
            ParseString(str);
        }

        /// <summary>
        /// The loop runs to i == Length so the last part is converted without a trailing dot.
        /// "2.10.3" gives 2, 10 and 3. "1.2" leaves the third part 0, and parts after the third are
        /// ignored. An empty part, as in "1..2", or a non-digit makes Convert.ToInt32 throw
        /// FormatException.
        /// </summary>
        private void ParseString(string str)
        {
            string strDbVer = string.Empty;
            bool boolFirstParsed = false;
            bool boolSecondParsed = false;
            bool boolThirdParsed = false;

            for (int i = 0; i <= str.Length; i++)
            {
                if (i < str.Length && str[i] != '.')
                    strDbVer += str[i].ToString();
                else
                {
                    if (nFirstValue == 0 && !boolFirstParsed)
                    {
                        nFirstValue = Convert.ToInt32(strDbVer);
                        boolFirstParsed = true;
                        strDbVer = string.Empty;
                        continue;
                    }
                    if (nSecondValue == 0 && !boolSecondParsed)
                    {
                        nSecondValue = Convert.ToInt32(strDbVer); ;
                        boolSecondParsed = true;
                        strDbVer = string.Empty;
                        continue; 
                    }
                    if (nThirdValue == 0 && !boolThirdParsed)
                    {
                        nThirdValue = Convert.ToInt32(strDbVer); ;
                        boolThirdParsed = true;
                        strDbVer = string.Empty;
                        continue; 
                    }
                }
            }
        }

        private int FirstValue
        {
            get { return nFirstValue; }
            set { nFirstValue = value; }
        }

        private int SecondValue
        {
            get { return nSecondValue; }
            set { nSecondValue = value; }
        }

        private int ThirdValue
        {
            get { return nThirdValue; }
            set { nThirdValue = value; }
        }
    }
}
