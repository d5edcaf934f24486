using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using UIConfig.Classes.Support;
using UIConfig.Forms;

namespace UIConfig.Classes
{
    //Клас для збереження конфігурації
    /// <summary>
    /// Класс сохранения конфигурации
    /// </summary>
    [Serializable]
    public class ConfigSerialized
    {
        //Таблица значений конфигурации
        // <name, config>
        /// <summary>
        /// Таблица значений конфигурации
        /// <name, config>
        /// </summary>
        private Hashtable ConfigTable = new Hashtable();

        public ConfigSerialized()
        {
        }

        #region Public Methods

        #region DataGridView

        /// <summary>
        /// Appended straight to Application.StartupPath, which has no trailing separator, so the
        /// path carries its own; the file sits beside the executable.
        /// </summary>
        private static string configFilePath = "\\config.dat";

        /// <summary>
        /// Set configuration for DataGridView using FrmDtgColumns
        /// </summary>
        /// <param name="name">Specify name for configuration</param>
        /// <param name="dgv"></param>
        public bool SetDgvConfiguration(string name, DataGridView dgv)
        {
            //show form FrmDtgColumns for form configuration
            FrmDtgColumns frmDtgColumns = new FrmDtgColumns(dgv);

            //Assign result
            if (frmDtgColumns.ShowDialog() == DialogResult.OK)
            {
                //Replace or Add into Hashtable
                if (ConfigTable.ContainsKey(name.Trim()))
                {
                    // Keys are trimmed, so " grid" and "grid" name the same entry; the stored list
                    // comes from the dialog and replaces any earlier one.
                    ConfigTable[name.Trim()] = frmDtgColumns.Config;
                }
                else
                {
                    ConfigTable.Add(name.Trim(), frmDtgColumns.Config);
                }
            }
            else
            {
                // A cancelled dialog leaves any existing entry untouched.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Get and Set configuration into DataGridView
        /// </summary>
        /// <param name="name">Specify name for configuration</param>
        /// <param name="dgv"></param>
        public bool GetDgvConfiguration(string name, DataGridView dgv)
        {
            // Get SortableList<DTGColumn>
            SortableList<DTGColumn> listColumns = null;
            //Check Name
            listColumns = ConfigTable[name.Trim()] as SortableList<DTGColumn>;
            // A missing name and an entry of another type both end up null through the "as" cast.
            if (listColumns == null)
            {
                return false;
            }
            //try apply configuration
            try
            {
                for (int i = 0; i < listColumns.Count; i++)
                {
                    //Set Visible
                    DTGColumn config = listColumns[i];
                    // Columns are matched by Name. Saved entries with no matching column are
                    // ignored, and grid columns absent from the list keep their current state.
                    for (int j = 0; j < dgv.Columns.Count; j++)
                    {
                        if (dgv.Columns[j].Name == config.m_strName)
                        {
                            dgv.Columns[j].Visible = config.Visible;
                            // Display indexes are applied in list order, and each assignment can
                            // shift other columns, so the saved list order matters.
                            dgv.Columns[j].DisplayIndex = config.m_nDisplayIndex;
                            // Width is restored only when the grid lets the user resize columns.
                            if (dgv.AllowUserToResizeColumns)
                            {
                                dgv.Columns[j].Width = config.m_nWidth;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failing entry is dropped so the next call returns false instead of failing
                // again. Columns changed before the failure keep their new values, and the method
                // still returns true.
                ConfigTable.Remove(name.Trim());
                Trace.WriteLine(ex.Message);
            }
            return true;
        }

        #endregion

        #region Object property

        /// <summary>
        /// Set configuration for Object type
        /// </summary>
        /// <param name="name">Specify name of object</param>
        /// <param name="property">Configuration object</param>
        public void SetObjectConfiguration(string name, Object property)
        {
            //Replace or Add into Hashtable
            if (ConfigTable.ContainsKey(name.Trim()))
            {
                // Shares the trimmed key space with grid entries. The value must be [Serializable]
                // for SaveConfig to write the table.
                ConfigTable[name.Trim()] = property;
            }
            else
            {
                ConfigTable.Add(name.Trim(), property);
            }
        }

        /// <summary>
        /// Get configuration from Object type
        /// </summary>
        /// <param name="name">Specify name of object</param>
        public Object GetObjectConfiguration(string name)
        {
            //get object from Hastable
            return ConfigTable[name.Trim()];
        }

        #endregion
        
        #region Form's property

        /// <summary>
        /// Clear all properties in Hashtable
        /// </summary>
        public void ClearConfig()
        {
            ConfigTable.Clear();
        }

        /// <summary>
        /// Set configuration for Form
        /// </summary>
        ///<param name="frm">Current form</param>
        public bool SetFrmConfiguration(Form frm)
        {
            try
            {
                FormProperties formProperties = new FormProperties();

                // The state is captured before switching to Normal, so Location and Size hold the
                // normal bounds rather than the minimized position or maximized size. The form
                // itself is left in Normal state.
                formProperties.FormState = frm.WindowState;

                if (frm.WindowState == FormWindowState.Minimized || frm.WindowState == FormWindowState.Maximized)
                {
                    frm.WindowState = FormWindowState.Normal;
                }

                formProperties.Location = frm.Location;
                formProperties.Size = frm.Size;

                //Replace or Add into Hashtable
                if (ConfigTable.ContainsKey(frm.Name))
                {
                    // Keyed by frm.Name untrimmed, unlike the grid and object entries.
                    ConfigTable[frm.Name] = formProperties;
                }
                else
                {
                    ConfigTable.Add(frm.Name, formProperties);
                }

                return true;
            }
            catch
            {
                // An exception before this point leaves the table unchanged.
                return false;
            }
        }

        /// <summary>
        /// Get and Set configuration into Form
        /// </summary>
        /// <param name="frm">Current form</param>
        public bool GetFrmConfiguration(Form frm)
        {
            try
            {
                if (ConfigTable.Count <= 0)
                {
                    return false;
                }

                if (!ConfigTable.Contains(frm.Name))
                {
                    return false;
                }

                // Location and Size go in before WindowState, so a form restored maximized still
                // has normal bounds to return to.
                FormProperties formProperties = ConfigTable[frm.Name] as FormProperties;
                frm.Location = formProperties.Location;
                frm.Size = formProperties.Size;
                frm.WindowState = formProperties.FormState;

                return true;
            }
            catch
            {
                // A null or mistyped entry throws above and is removed here.
                ConfigTable.Remove(frm.Name);
                return false;
            }
        }

        #endregion

        #region MDI Children forms

        //Set MDI Children Forms
        public bool SetMdiChildrenConfiguration(Form frm)
        {
            try
            {
                if (frm.IsMdiContainer)
                {
                    System.Collections.Generic.List<string> windows = new System.Collections.Generic.List<string>();

                    //List of Forms
                    //Запоминаем в обратном порядке
                    foreach (Form child in frm.MdiChildren)
                    {
                        // Inserting at 0 stores the children in reverse MdiChildren order.
                        windows.Insert(0, child.Name);
                    }

                    //Replace or Add into Hashtable
                    if (ConfigTable.ContainsKey(frm.Name + ".MdiChildren"))
                    {
                        // Stored under its own key, so it does not overwrite the form's bounds
                        // kept under frm.Name.
                        ConfigTable[frm.Name + ".MdiChildren"] = windows;
                    }
                    else
                    {
                        ConfigTable.Add(frm.Name + ".MdiChildren", windows);
                    }

                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Вызывает событие RestoreUIConfigDelegate с параметрами списка последних форм, которые были открыты
        /// </summary>
        /// <param name="frm">Текущая форма</param>
        /// <param name="evtUIRestore">Делегат - ссылка на функцию для открытия форм</param>
        public bool GetMdiChildrenConfiguration(Form frm, RestoreUIConfigDelegate evtUIRestore)
        {
            try
            {
                if (!frm.IsMdiContainer)
                {
                    return false;
                }

                // With no delegate the table is not read and the result is still true.
                if (evtUIRestore != null)
                {
                    if (!ConfigTable.Contains(frm.Name + ".MdiChildren"))
                    {
                        return false;
                    }

                    System.Collections.Generic.List<string> listChildren = ConfigTable[frm.Name + ".MdiChildren"] as System.Collections.Generic.List<string>;
                    // An empty list does not invoke the callback but still returns true.
                    if (listChildren != null && listChildren.Count > 0)
                    {
                        evtUIRestore(listChildren);
                    }
                }

                return true;
            }
            catch
            {
                // An exception thrown by the callback also removes the saved list.
                ConfigTable.Remove(frm.Name + ".MdiChildren");
                
                return false;
            }
        }



        #endregion

        #region Save / Load configuration into File

        /// <summary>
        /// Сохранение ConfigTable в файл в Serialized типе
        /// </summary>
        public void SaveConfig()
        {
            try
            {
                if (ConfigTable != null)
                {
                    // FileMode.Create truncates any existing file. Any failure is swallowed.
                    BinaryFormatter formatter = new BinaryFormatter();
                    
                    //initialize an output stream
                    using (Stream outputStream = new FileStream(Application.StartupPath + configFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        //serialize hashTable to outputStream
                        formatter.Serialize(outputStream, ConfigTable);

                        //Close stream 
                        outputStream.Close();
                    }
                }
            }
            catch
            {
                //Не сохранено: таблица в памяти остаётся как была
            }
        }

        /// <summary>
        /// Load конфигурации из файла и десериализация
        /// </summary>
        public void LoadConfig()
        {
            BinaryFormatter formatter = new BinaryFormatter();

            // File.OpenRead is outside the try, so its exceptions reach the caller.
            if (File.Exists(Application.StartupPath + configFilePath))
            {
                //Initialize an input stream
                Stream inputStream = File.OpenRead(Application.StartupPath + configFilePath);
                //deserialize to the ConfigTable
                
                try
                {
                    // Replaces the whole table. File content that is not a Hashtable, or that
                    // cannot be read, leaves an empty table.
                    ConfigTable = formatter.Deserialize(inputStream) as Hashtable;
                    if (ConfigTable == null)
                    {
                        ConfigTable = new Hashtable();
                    }
                }
                catch
                {
                    ConfigTable = new Hashtable();
                }

                inputStream.Close();
            }
            else
            {
                // With no file, entries set before loading are discarded.
                ConfigTable = new Hashtable();
            }
        }

        #endregion        

        #endregion
    }
}
