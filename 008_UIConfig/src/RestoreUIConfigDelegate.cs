using System;
using System.Collections.Generic;

namespace UIConfig
{
    //Делегат для функции работы с последними формами
    /// <summary>
    /// Делегат для функции работы с последними формами
    /// </summary>
    public delegate void RestoreUIConfigDelegate(List<String> listChildren);
}
