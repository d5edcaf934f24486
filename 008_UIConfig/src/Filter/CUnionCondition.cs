/*
 * Holds a mutable pair of an integer id and a name; a new instance starts with 0 and an empty
 * string, and the two-argument constructor sets both values at once.
 */
using System;

namespace UIConfig.Filter
{
    /// <summary>
    /// Pairs an id with a display name.
    /// </summary>
    public class CUnionCondition
    {
        #region Public Properties

        #region Id

        public int UnionId
        {
            get { return nUnionId; }
            set { nUnionId = value; }
        }

        #endregion

        #region UnionName

        public string UnionName
        {
            get { return strUnionName; }
            set { strUnionName = value; }
        }

        #endregion

        #endregion

        #region Members

        private int nUnionId;
        private string strUnionName = string.Empty;

        #endregion

        #region Constructors

        public CUnionCondition()
        {

        }

        public CUnionCondition(int UnionId, string UnionName)
        {
            this.nUnionId = UnionId;
            // The name is stored as given, so a null passed here replaces the empty-string
            // default.
            this.strUnionName = UnionName;
        }

        #endregion
    }
}
