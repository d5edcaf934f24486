using System.Windows.Forms;
using BridaVia;
using ElveRel.TokenCommon;

namespace BITUserAuthentication
{
    /// <summary>
    /// Смена каталога ключей (FrmLogin.SetPFXFolder)
    /// </summary>
    public delegate void SetPFXFolderDeletgate(string pfxFolder);

    /// <summary>
    /// Показ диалога настроек (кнопка btnOption)
    /// </summary>
    public delegate void ShowSettingDialogDelegate(Form owner);

    /// <summary>
    /// Проверка соединения с сервером перед входом; false отменяет вход
    /// </summary>
    public delegate bool TestConnectionDelegate(Form owner);

    /// <summary>
    /// Определение прокси-сервера перед входом
    /// </summary>
    public delegate void FindProxyDelegate();

    /// <summary>
    /// Передача идентификатора ЭЦП (поле OU сертификата) как рабочего места
    /// </summary>
    public delegate void SetCertificateIdentDelegate(string certIdent);

    /// <summary>
    /// Вход пользователя с выбранным носителем, сертификатом и PIN-кодом.
    /// message - текст сервера (при успехе показывается как предупреждение)
    /// </summary>
    public delegate bool LoginDelegate(int usbSlot, TokenMediaType deviceType, Certificate cert,
        string deviceName, string pin, string login, string password, out string message);

    /// <summary>
    /// Запись сообщения в журнал
    /// </summary>
    public delegate void WriteToLogDelegate(string message);
}
