using System;

namespace UIConfig.Filter
{
    /// <summary>
    /// Pairs an id with a display name; neither can change after construction.
    /// </summary>
    public class CUnionCondition
    {
        public CUnionCondition(int nId, String strName) 
        {
            nUnionId = nId;
            strUnionName = strName;
        }

        public int UnionId
        {
            get { return nUnionId; }
        }
        public String UnionName
        {
            get { return strUnionName; }
        }

        private int nUnionId = 0;
        private String strUnionName = null;
    }
}
