/*
 * Supplies Ukrainian captions and tooltips for the WinForms ReportViewer's toolbar, menus, search,
 * paging and parameter area by implementing IReportViewerMessages, whose properties the viewer
 * reads instead of its built-in texts. Every member is a read-only property returning a fixed
 * string or null, so the class holds no state and one instance can be shared. Where a button and a
 * menu item do the same thing, both properties return the same text, so the two stay consistent.
 */
namespace MileRo.Report
{
    using Microsoft.Reporting.WinForms;

    public class ReportMessages : IReportViewerMessages
    {
        /// <summary>
        /// The tooltip and the menu item for returning from a drillthrough report to its parent
        /// share one caption.
        /// </summary>
        public string BackButtonToolTip
        {
            get
            {
                return "Назад";
            }
        }

        public string BackMenuItemText
        {
            get
            {
                return "Назад";
            }
        }

        /// <summary>
        /// Pairs with UserNamePrompt and PasswordPrompt below, for report data sources that need a
        /// login.
        /// </summary>
        public string ChangeCredentialsText
        {
            get
            {
                return "Зминити дані авторизації";
            }
        }

        public string CurrentPageTextBoxToolTip
        {
            get
            {
                return "Поточна сторінка";
            }
        }

        public string DocumentMapButtonToolTip
        {
            get
            {
                return "Мапа документу";
            }
        }

        public string DocumentMapMenuItemText
        {
            get
            {
                return "Мапа документу";
            }
        }

        public string ExportButtonToolTip
        {
            get
            {
                return "Экспорт";
            }
        }

        public string ExportMenuItemText
        {
            get
            {
                return "Экспорт";
            }
        }

        /// <summary>
        /// Returning null leaves the viewer's own default text in place. This class does so for the
        /// five boolean and null-value captions of the parameter area: FalseValueText,
        /// TrueValueText, NullCheckBoxText, NullCheckBoxToolTip and NullValueText.
        /// </summary>
        public string FalseValueText
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// FindButtonText starts a search for the text in the search box, and FindNextButtonText
        /// moves to the next match. NoMoreMatches and TextNotFound below report a search with no
        /// further matches and one with none at all.
        /// </summary>
        public string FindButtonText
        {
            get
            {
                return "Пошук";
            }
        }

        public string FindButtonToolTip
        {
            get
            {
                return "Пошук";
            }
        }

        public string FindNextButtonText
        {
            get
            {
                return "Пошук далі";
            }
        }

        public string FindNextButtonToolTip
        {
            get
            {
                return "Пошук далі";
            }
        }

        public string FirstPageButtonToolTip
        {
            get
            {
                return "Перша";
            }
        }

        public string LastPageButtonToolTip
        {
            get
            {
                return "Остання";
            }
        }

        public string NextPageButtonToolTip
        {
            get
            {
                return "Наступна";
            }
        }

        public string NoMoreMatches
        {
            get
            {
                return "Не знайдено";
            }
        }

        public string NullCheckBoxText
        {
            get
            {
                return null;
            }
        }

        public string NullCheckBoxToolTip
        {
            get
            {
                return null;
            }
        }

        public string NullValueText
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Placed between the current page number and the total, so page 3 of a 10-page report
        /// reads "3 з 10" in the toolbar.
        /// </summary>
        public string PageOf
        {
            get
            {
                return "з";
            }
        }

        public string PageSetupButtonToolTip
        {
            get
            {
                return "Параметри друку";
            }
        }

        public string PageSetupMenuItemText
        {
            get
            {
                return "Параметри друку";
            }
        }

        /// <summary>
        /// Tooltip for the button that shows or hides the parameter area, where SelectAll and
        /// SelectAValue below label multi-value and drop-down parameter choices.
        /// </summary>
        public string ParameterAreaButtonToolTip
        {
            get
            {
                return "Вибір параметру";
            }
        }

        public string PasswordPrompt
        {
            get
            {
                return "Пароль";
            }
        }

        public string PreviousPageButtonToolTip
        {
            get
            {
                return "Попередня";
            }
        }

        public string PrintButtonToolTip
        {
            get
            {
                return "Друк";
            }
        }

        public string PrintLayoutButtonToolTip
        {
            get
            {
                return "Макет сторінки";
            }
        }

        public string PrintLayoutMenuItemText
        {
            get
            {
                return "Макет сторінки";
            }
        }

        public string PrintMenuItemText
        {
            get
            {
                return "Друк";
            }
        }

        /// <summary>
        /// Shown while the report is being processed. StopButtonToolTip and StopMenuItemText label
        /// the action that cancels that processing.
        /// </summary>
        public string ProgressText
        {
            get
            {
                return "Підготовка даних";
            }
        }

        public string RefreshButtonToolTip
        {
            get
            {
                return "Оновити";
            }
        }

        public string RefreshMenuItemText
        {
            get
            {
                return "Оновити";
            }
        }

        public string SearchTextBoxToolTip
        {
            get
            {
                return "Текст для пошуку";
            }
        }

        public string SelectAll
        {
            get
            {
                return "Вибрати все";
            }
        }

        public string SelectAValue
        {
            get
            {
                return "Вибир значення";
            }
        }

        public string StopButtonToolTip
        {
            get
            {
                return "Зупинити";
            }
        }

        public string StopMenuItemText
        {
            get
            {
                return "Зупинити";
            }
        }

        public string TextNotFound
        {
            get
            {
                return "Текст не знайдено";
            }
        }

        public string TotalPagesToolTip
        {
            get
            {
                return "Всього сторінок";
            }
        }

        public string TrueValueText
        {
            get
            {
                return null;
            }
        }

        public string UserNamePrompt
        {
            get
            {
                return "Користувач";
            }
        }

        /// <summary>
        /// Labels the button that runs the report with the values chosen in the parameter area; the
        /// text and the tooltip are the same.
        /// </summary>
        public string ViewReportButtonText
        {
            get
            {
                return "Перегляд звіту";
            }
        }

        public string ViewReportButtonToolTip
        {
            get
            {
                return "Перегляд звіту";
            }
        }

        /// <summary>
        /// ZoomToPageWidth and ZoomToWholePage below are the named entries of the zoom list, next
        /// to the percentage values the viewer supplies itself.
        /// </summary>
        public string ZoomControlToolTip
        {
            get
            {
                return "Масштаб";
            }
        }

        public string ZoomMenuItemText
        {
            get
            {
                return "Масштаб";
            }
        }

        public string ZoomToPageWidth
        {
            get
            {
                return "Ширина сторінки";
            }
        }

        public string ZoomToWholePage
        {
            get
            {
                return "Показати все";
            }
        }
    }
}
