/*
 * Edits one guarantee request row in a modal dialog and converts amounts and dates to Ukrainian
 * text. On load, a row whose ClientID is null is treated as new and filled with defaults taken
 * from CClientData, and then every control is bound to the row through bindSrcRequest. OK checks
 * the MFO, the blocked account and a positive sum, then commits with EndEdit, while Cancel
 * discards pending edits with CancelEdit. The bank picker and leaving the sum box write into the
 * row directly, then call ReadValue on a stored binding so the read-only text boxes show the new
 * value.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.Text;

namespace MileRo.Guarantee
{
    public partial class FrmGuarantRequest : Form
    {
        /// <summary>
        /// Row under edit, set only by the constructor; when it is null, Load returns before any
        /// binding is made.
        /// </summary>
        private DataRowView drvRequest = null;
#region Private variables
        /// <summary>
        /// Kept as fields, unlike the other bindings, because code writes MFOBlockAcc and
        /// GuarantSumLetter straight into the row and must then call ReadValue to refresh the
        /// read-only text boxes.
        /// </summary>
        private Binding bindMFOBlockAcc = null;
        private Binding bindSumLetter = null;
        /// <summary>
        /// Characters allowed by DoubleMasked_KeyPress and NumericMasked_KeyPress; Backspace is
        /// allowed separately.
        /// </summary>
        protected string strDoubleMasked = ",.0123456789";
        protected string strNumericMasked = "0123456789";
#endregion
#region Constructors
        /// <summary>
        /// The row is stored before InitializeComponent, so it is already set when the Load handler
        /// wired there runs.
        /// </summary>
        public FrmGuarantRequest(DataRowView drv)
        {
            drvRequest = drv;
            this.InitializeComponent();
        }
#endregion
#region UI Events
        private void FrmGuarantRequest_Load(object sender, EventArgs e)
        {
            try
            {
                if (drvRequest == null)
                    return;
                // A null ClientID marks a new request; GuaranteeID -1 and a zero sum are
                // placeholders, and today's date without time becomes the trade date.
                if (Convert.IsDBNull(drvRequest["ClientID"]))
                {
                    drvRequest["GuaranteeID"] = -1;
                    drvRequest["ClientID"] = CClientData.ClientID;
                    drvRequest["BrokerID"] = CClientData.BrokerID;
                    drvRequest["Edrpou"] = CClientData.Edrpou;
                    drvRequest["IsBank"] = CClientData.IsMemberBank;
                    drvRequest["GuarantSum"] = 0;
                    drvRequest["DateTrade"] = DateTime.Now.Date;
                    drvRequest["IsSatisfy"] = false;
                }

                // Источник данных - таблица с данными о гарантии
                this.bindSrcRequest.DataSource = drvRequest;
                // formattingEnabled is true on every binding, so DBNull and type conversion go
                // through the binding's formatting rather than failing outright.
                bindMFOBlockAcc = new Binding("Text", this.bindSrcRequest, "MFOBlockAcc", true);
                bindSumLetter = new Binding("Text", this.bindSrcRequest, "GuarantSumLetter", true);

                // РФС
                this.txtClientID.DataBindings.Add(new Binding("Text", this.bindSrcRequest, "ClientID", true));
                // Код Корреспондента
                this.txtBrokerID.DataBindings.Add(new Binding("Text", this.bindSrcRequest, "BrokerID", true));
                // Дата заявки
                this.dtPickDateTrade.DataBindings.Add(new Binding("Value", this.bindSrcRequest, "DateTrade", true));
                // Является банком
                this.chkIsBank.DataBindings.Add(new Binding("Checked", this.bindSrcRequest, "IsBank", true));
                // МФО клиента РФС
                this.txtMFOBlockAcc.DataBindings.Add(bindMFOBlockAcc);
                // Блокированный счет
                this.txtBlockAcc.DataBindings.Add(new Binding("Text", this.bindSrcRequest, "BlockAcc", true));
                // ОКПО клиента РФС
                this.txtOKPO.DataBindings.Add(new Binding("Text", this.bindSrcRequest, "Edrpou", true));
                // Сумма Гарантии
                this.txtGuarantSum.DataBindings.Add(new Binding("Text", this.bindSrcRequest, "GuarantSum", true, DataSourceUpdateMode.OnPropertyChanged, 0, "N2"));
                // Сумма гарантии прописью
                this.txtSumLetter.DataBindings.Add(bindSumLetter);
                // Заявка удовлетворена
                this.chkIsSatisfy.DataBindings.Add(new Binding("Checked", this.bindSrcRequest, "IsSatisfy", true));
                // Причина неприятия заявки
                this.txtRejectCause.DataBindings.Add(new Binding("Text", this.bindSrcRequest, "RejectCause", true, DataSourceUpdateMode.OnPropertyChanged, "", "N2"));
            }
            catch (Exception ex)
            {
                // Any failure while binding is only shown; the form stays open with whatever
                // bindings were added before the exception.
                MessageBox.Show(this, ex.Message);
            }
        }
        /// <summary>
        /// Checks run in a fixed order and stop at the first failure: focus the field, show the
        /// message, and set DialogResult to None so the dialog stays open.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            if (this.txtMFOBlockAcc.Text.Length <= 0)
            {
                this.txtMFOBlockAcc.Focus();
                MessageBox.Show(this, "Вкажіть МФО банку.", this.Text);
                this.DialogResult = DialogResult.None;
                return;
            }
            if (this.txtBlockAcc.Text.Length <= 0)
            {
                this.txtBlockAcc.Focus();
                MessageBox.Show(this, "Вкажіть блок. рахунок.", this.Text);
                this.DialogResult = DialogResult.None;
                return;
            }
            double dNum = 0;
            // Parses with the current culture, so the text must follow its decimal separator;
            // "0,00" parses but the next check rejects it because it is not above zero.
            if (!double.TryParse(this.txtGuarantSum.Text, out dNum))
            {
                this.txtGuarantSum.Focus();
                MessageBox.Show(this, "Вкажіть суму заяви.", this.Text);
                this.DialogResult = DialogResult.None;
                return;
            }
            if (dNum <= 0)
            {
                this.txtGuarantSum.Focus();
                MessageBox.Show(this, "Вкажіть суму заяви.", this.Text);
                this.DialogResult = DialogResult.None;
                return;
            }

            // Завершение редактирования экранных данных
            this.bindSrcRequest.EndEdit();

            // Возврат в родительскую форму
            this.DialogResult = DialogResult.OK;
        }
        private void btnCancel_Click(object sender, EventArgs e)
        {
            // CancelEdit rolls back uncommitted changes to the current item, including the
            // defaults Load wrote for a new row, if they were not yet committed.
            this.bindSrcRequest.CancelEdit();
            this.DialogResult = DialogResult.Cancel;
        }
        /// <summary>
        /// txtMFOBlockAcc is read-only, so this picker is the only way to set the MFO; the current
        /// MFO is passed to FrmBanks, and the row changes only when the picker returns OK.
        /// </summary>
        private void btnBankSelect_Click(object sender, EventArgs e)
        {
            try
            {
                // Окно выбора банка
                MileRo.Dictionary.FrmBanks frmBanks = new MileRo.Dictionary.FrmBanks(drvRequest["MFOBlockAcc"].ToString());
                if (frmBanks.ShowDialog(this) == DialogResult.OK)
                {
                    drvRequest["MFOBlockAcc"] = frmBanks.MFO;
                    // The row was changed behind the binding, so ReadValue copies it back into the
                    // text box.
                    bindMFOBlockAcc.ReadValue();
                    this.txtBlockAcc.Focus();
                }
                frmBanks.Dispose();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message);
            }
        }
        /// <summary>
        /// Blocks any typed character that is not a digit or Backspace; it is attached to the MFO
        /// and blocked-account boxes.
        /// </summary>
        private void NumericMasked_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (strNumericMasked.IndexOf(e.KeyChar) < 0
                && e.KeyChar != (char)Keys.Back)
                e.Handled = true;		// останавливает дальнейшую обработку переданный данных
        }
        private void DoubleMasked_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (strDoubleMasked.IndexOf(e.KeyChar) < 0
                && e.KeyChar != (char)Keys.Back)
                e.Handled = true;		// останавливает дальнейшую обработку переданный данных
        }
#endregion
#region Приведение суммы в гривнях к строковому представлению и сумма прописью
        /// <summary>
        /// Picks the Ukrainian plural form from the last two digits: 21 gives 1, so one; 23 gives
        /// 3, so two; 11 to 20 fall to val % 20, so 15 gives five and 20 gives 0, so five.
        /// </summary>
        public string Case(long val, string one, string two, string five)
        {
            long t = (val % 100 > 20) ? val % 10 : val % 20;

            switch (t)
            {
                case 1: return one;
                case 2:
                case 3:
                case 4: return two;
                default: return five;
            }
        }
        /// <summary>
        /// Spells only the last three digits of val followed by the unit word; a zero group returns
        /// an empty string with no unit word, so callers add the plural word themselves.
        /// </summary>
        private string BaseNumberToStr(long val, bool male, string one, string two, string five)
        {
            // The arrays are rebuilt on every call, so the feminine substitution below does not
            // carry over to later calls.
            string[] _1_19 = 
                        { ""         ,"один "       ,"два "        ,"три "       ,"чотири "    ,"п'ять "     ,
			  "шiсть "      ,"сiм "        ,"вiсiм "     ,"дев'ять "   ,"десять "    ,"одинадцять ",
			  "дванадцять " ,"тринадцять " ,"чотирнадцять "  ,"п'ятнадцять "    ,"шiстнадцять ",
			  "сiмнадцять " ,"вiсiмнадцять "  ,"дев'ятнадцять "};
            string[] dozens = 
                        {""         ,"десять "     ,"двадцять "   ,"тридцять "  ,"сорок "     ,"п'ятдесят " ,
	              "шiстдесят "  ,"сiмдесят "   ,"вiсiмдесят ","дев'яносто "};
            string[] hundreds = 
                        {""         ,"сто "        ,"двiстi "     ,"триста "    ,"чотириста "  ,"п'ятсот "   ,
	              "шiстсот "    ,"сiмсот "     ,"вiсiмсот "  ,"дев'ятсот "};
            long num = val % 1000;
            if (0 == num) return ""; // если 0 возвращаем пустую строку
            if (num < 0) throw new ArgumentOutOfRangeException("val", "Параметр не может быть отрицательным");

            if (!male)
            { // все слова общего рода заменяем на женский
                _1_19[1] = "одна "; _1_19[2] = "двi ";
            }

            // Example for 342 with the thousand forms and male false: "триста " + "сорок " + "двi
            // " + Case(342 → 2) = "тисячi", then a space.
            StringBuilder sb = new StringBuilder(hundreds[num / 100]);
            if (num % 100 < 20)
                sb.Append(_1_19[num % 100]);
            else
            {
                sb.Append(dozens[num % 100 / 10]);
                sb.Append(_1_19[num % 10]);
            }
            sb.Append(Case(num, one, two, five));
            if (sb.Length != 0)
                sb.Append(' ');

            return sb.ToString();
        }
        /// <summary>
        /// Trims both parts and joins them with one space; a null argument throws when Trim is
        /// called on it.
        /// </summary>
        public string strChiefWithPost(string BrokerPost, string FIOshort)
        {
            return BrokerPost.Trim() + " " + FIOshort.Trim();
        }
        /// <summary>
        /// Spells a long by three-digit groups from the lowest up, each inserted in front of the
        /// text already built; the units group has no unit word because one, two and five are
        /// empty.
        /// </summary>
        public string NumberToStr(long val)
        {
            var one = "";
            var two = "";
            var five = "";

            bool neg = false;
            if (val < 0)
            {
                val = -val;
                neg = true;
            }

            long t = val;
            StringBuilder sb = new StringBuilder();

            // Zero gets a literal "0 "; the units group is then empty, so only the empty five form
            // follows.
            if (t == 0)
                sb.Append("0 ");

            if (t % 1000 != 0)
                sb.Append(BaseNumberToStr(t, false, one, two, five));  // формируем строку для не кратных тысяче значений
            else sb.Append(five);

            t = t / 1000;
            // Thousands are feminine, millions and above masculine; five group calls cover the
            // digits up to the trilliard group. Example: 2005000 gives "два мiльйона " + "п'ять
            // тисяч ".
            sb.Insert(0, BaseNumberToStr(t, false, "тисяча", "тисячi", "тисяч"));

            t = t / 1000;
            sb.Insert(0, BaseNumberToStr(t, true, "мiльйон", "мiльйона", "мiльйонiв"));

            t = t / 1000;
            sb.Insert(0, BaseNumberToStr(t, true, "мiлiард", "мiлiарда", "мiлiардiв"));

            t = t / 1000;
            sb.Insert(0, BaseNumberToStr(t, true, "трилiон", "трилiона", "триллiонiв"));

            t = t / 1000;
            sb.Insert(0, BaseNumberToStr(t, true, "трилiард", "трилiарда", "трилiардiв"));

            if (neg)
                sb.Insert(0, "мiнус ");

            return sb.ToString();
        }
        /// <summary>
        /// Like NumberToStr but with feminine hryvnia forms on the units group, and kopecks written
        /// as two digits followed by their plural word.
        /// </summary>
        public string CurrencyToStr(double val)
        {
            var seniorOne = "гривня ";
            var seniorTwo = "гривнi ";
            var seniorFive = "гривень ";

            var juniorOne = "копiйка ";
            var juniorTwo = "копiйки ";
            var juniorFive = "копiйок ";

            bool neg = false;
            if (val < 0) { val = -val; neg = true; }

            long t = (long)val;
            // Adding 0.005 and truncating rounds to the nearest kopeck: 1.999 gives 100, which the
            // next line carries into hryvnias, so t becomes 2 and kop becomes 0.
            long kop = (long)((val - t + 0.005) * 100);
            if (kop == 100) { t++; kop = 0; }   // 100 копеек - перенос в гривны

            StringBuilder sb = new StringBuilder();

            if (t == 0) sb.Append("0 ");

            if (t % 1000 != 0)  // формируем строку для не кратных тысяче значений
                sb.Append(BaseNumberToStr(t, false, seniorOne, seniorTwo, seniorFive));
            else
                sb.Append(seniorFive);

            t = t / 1000;
            sb.Insert(0, BaseNumberToStr(t, false, "тисяча", "тисячi", "тисяч"));

            t = t / 1000;
            sb.Insert(0, BaseNumberToStr(t, true, "мiльйон", "мiльйона", "мiльйонiв"));

            t = t / 1000;
            sb.Insert(0, BaseNumberToStr(t, true, "мiлiард", "мiлiарда", "мiлiардiв"));

            t = t / 1000;
            sb.Insert(0, BaseNumberToStr(t, true, "трилiон", "трилiона", "триллiонiв"));

            t = t / 1000;
            sb.Insert(0, BaseNumberToStr(t, true, "трилiард", "трилiарда", "трилiардiв"));
            if (neg) sb.Insert(0, "мiнус ");

            // Kopecks stay digits, e.g. 5 gives "05 ", and Case(0) picks the five form, so a whole
            // amount ends in "00 копiйок ".
            sb.Append(kop.ToString("00 "));          // копейки - всегда 2 цифры с лидирующим нулем
            sb.Append(Case(kop, juniorOne, juniorTwo, juniorFive));    // окончание для копеек
            return sb.ToString();
        }
        /// <summary>
        /// Returns the genitive month name used in written dates, or "Error" for a number outside 1
        /// to 12.
        /// </summary>
        public string getMonthName(int monthNum)
        {
            switch (monthNum)
            {
                case 1: return "січня";
                case 2: return "лютого";
                case 3: return "березня";
                case 4: return "квітня";
                case 5: return "травня";
                case 6: return "червня";
                case 7: return "липня";
                case 8: return "серпня";
                case 9: return "вересня";
                case 10: return "жовтня";
                case 11: return "листопада";
                case 12: return "грудня";
                default: return "Error";
            }
        }
        /// <summary>
        /// Formats a date as a zero-padded day, the genitive month name and the year; day 5 of
        /// month 3 gives "05 березня" followed by the year.
        /// </summary>
        public string dateToString(DateTime d)
        {
            DateTime rd;
            string rByDate = "";

            try
            {
                rd = d;
            }
            catch (Exception ex)
            {
                CLogger.WriteToLog("Сумма прописью dateToString" + ex.Message);
                return " ";
            }

            if (rd.Day < 10) rByDate = "0";
            rByDate = rByDate + rd.Day.ToString() + " " + this.getMonthName(rd.Month) + " " + rd.Year.ToString();

            return rByDate;
        }
        /// <summary>
        /// The sum binding updates on property change, so the text is re-parsed here to fill
        /// GuarantSumLetter, or to clear it to DBNull when parsing fails; ReadValue then shows the
        /// result in the read-only words box.
        /// </summary>
        private void txtGuarantSum_Leave(object sender, EventArgs e)
        {
            double dNum = 0;
            if (double.TryParse(this.txtGuarantSum.Text, out dNum))
            {
                drvRequest["GuarantSumLetter"] = CurrencyToStr(dNum);
                this.bindSumLetter.ReadValue();
            }
            else
            {
                drvRequest["GuarantSumLetter"] = DBNull.Value;
                this.bindSumLetter.ReadValue();
            }
        }
#endregion
    }
}
