/*
 * Holds a form's saved bounds and window state for ConfigSerialized, which stores it under the
 * form's Name. Location and Size are read only after a minimized or maximized form is switched to
 * Normal, so they hold the normal bounds. On restore they are applied before FormState.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace UIConfig.Classes
{
    [Serializable]
    public class FormProperties
    {
        private String m_strName;
        private Point m_ptLocation;
        private Size m_szSize;
        private FormWindowState m_stFormState;

        #region Properties

        /// <summary>
        /// Not set by ConfigSerialized, because the table key already carries the form's name.
        /// </summary>
        public String strName
        {
            get { return m_strName; }
            set { m_strName = value; }
        }

        public Point Location
        {
            get { return m_ptLocation; }
            set { m_ptLocation = value; }
        }

        public Size Size
        {
            get { return m_szSize; }
            set { m_szSize = value; }
        }

        public FormWindowState FormState
        {
            get { return m_stFormState; }
            set { m_stFormState = value; }
        }

        #endregion                

        public FormProperties()
        { 
        }

        public FormProperties(Point ptLocation, Size szSize, FormWindowState stFormState)
        {
            m_ptLocation = ptLocation;
            m_szSize = szSize;
            m_stFormState = stFormState;
        }
    }
}
