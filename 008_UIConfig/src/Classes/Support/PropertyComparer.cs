using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace UIConfig.Classes.Support
{
    //Comparer sorted in SortableList
    /// <summary>
    /// Класс для сравнения свойств в списке SortableList
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class PropertyComparer<T> : IComparer<T>
    {
        private PropertyDescriptor _property;
        private ListSortDirection _direction;

        public PropertyComparer(PropertyDescriptor property, ListSortDirection direction)
        {
            _property = property;
            _direction = direction;
        }

        /// <summary>
        /// Only the descriptor's name is used; values are fetched by reflection.
        /// </summary>
        public int Compare(T xWord, T yWord)
        {
            // Получение значения свойств
            object xValue = GetPropertyValue(xWord, _property.Name);
            object yValue = GetPropertyValue(yWord, _property.Name);

            // Сравнение
            if (_direction == ListSortDirection.Ascending)
            {
                return CompareAscending(xValue, yValue);
            }
            else
            {
                return CompareDescending(xValue, yValue);
            }
        }

        /// <summary>
        /// Not part of IComparer&lt;T&gt;; List.Sort calls only Compare.
        /// </summary>
        public bool Equals(T xWord, T yWord)
        {
            return xWord.Equals(yWord);
        }

        public int GetHashCode(T obj)
        {
            return obj.GetHashCode();
        }

        // Сравнение по возрастанию
        private int CompareAscending(object xValue, object yValue)
        {
            int result;

            if (xValue == null || yValue == null) // пустое значение меньше любого другого
            {
                // Null sorts before any value when ascending; two nulls are equal.
                result = (xValue == null) ? ((yValue == null) ? 0 : -1) : 1;
            }
            else if (xValue is IComparable) // если x реализует интерфейс IComparable
            {
                // Only x has to be IComparable. A y of another type is passed as object, and
                // CompareTo may throw.
                result = ((IComparable)xValue).CompareTo(yValue);
            }
            else if (xValue.Equals(yValue)) // если x и y равны
            {
                result = 0;
            }
            else // если х не реализует IComparable и х и у не равны
            {
                // The fallback compares string forms with the current culture.
                result = xValue.ToString().CompareTo(yValue.ToString());
            }

            return result;
        }

        // Сравнение по убыванию
        private int CompareDescending(object xValue, object yValue)
        {
            // Negating the result also moves nulls to the end.
            return CompareAscending(xValue, yValue) * -1;
        }

        // Получение значения свойства объекта
        private object GetPropertyValue(T value, string property)
        {
            // Resolved on each value's runtime type. A name missing there makes GetProperty return
            // null, and the call throws.
            return value.GetType().GetProperty(property).GetValue(value, null);
        }
    }
}
