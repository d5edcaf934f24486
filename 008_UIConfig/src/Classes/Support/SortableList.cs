/*
 * Sorts its items by a named property through PropertyComparer and remembers the last property and
 * direction between calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace UIConfig.Classes.Support
{
    // Sortable list
    /// <summary>
    /// Сортируемый список
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [Serializable]
    public class SortableList<T> : List<T>
    {
        private string _propertyName;
        private bool _ascending;

        public void Sort(string propertyName, bool ascending)
        {
            // Repeating the previous property and direction flips the direction: Sort("Visible",
            // true) sorts ascending the first time and descending the second.
            if (_propertyName == propertyName && _ascending == ascending)
            {
                _ascending = !ascending;
            }
            else
            {
                _propertyName = propertyName;
                _ascending = ascending;
            }

            PropertyComparer<T> comparer;
            // Find ignores case but only sees properties, so a public field such as
            // DTGColumn.m_strName cannot be named here.
            comparer = new PropertyComparer<T>(TypeDescriptor.GetProperties(typeof(T)).Find(propertyName, true), (_ascending) ? ListSortDirection.Ascending : ListSortDirection.Descending);

            base.Sort(comparer);
        } 
    }
}
