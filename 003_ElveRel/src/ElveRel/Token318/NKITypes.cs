using System;

namespace ElveRel.Token318
{
    /// <summary>
    /// These are static fields, not constants, so any code can change them at run time and they
    /// cannot be used as switch case labels.
    /// </summary>
    public static class NKITypes
    {
        public static byte NoUse = 0;
        public static byte PassiveFile = 1;     // Носій ґрунтується на файлах.
        public static byte PassiveCard = 2;     // Носій ґрунтується на смарт-картах.
        public static byte ActiveCard = 3;
        public static byte HSM = 4;
        /// <summary>
        /// Author sits at 128, apart from the 0 to 4 range used by the device types.
        /// </summary>
        public static byte Author = 128;
        public static byte Unknown = 255;       // Невизначений тип НКЗІ.
    }

    /// <summary>
    /// Error codes from the device layer; they are constants, so GetError can use them directly as
    /// case labels.
    /// </summary>
    public static class NKIErrorCodes
    {
        public const byte nkiOK = 0x00;                 //Успішне завершення функції.

        //--- General error codes ---
        // Common errors for basic's NKI operation. Загальні помилки базових операцій.
        public const byte nkiInvalidContext = 0x01;                 //Невірний контекст, переданий функції NKI.
        public const byte nkiTypeNotSupported = 0x02;                 //Тип НКЗІ не підтримується.
        public const byte nkiNotConnected = 0x03;                 //НКЗІ не підключено.
        public const byte nkiAlreadyUsed = 0x04;                 //Контекст вже використовується в інших цілях.

        // Device errors. Помилки НКЗІ.
        public const byte nkiCorruptedNKI = 0x20;                 //НКЗІ пошкоджений.
        public const byte nkiCorruptedNKIorPassw = 0x21;                 //НКЗІ пошкоджено або передано некоректний пароль.
        public const byte nkiUnsupportedVersion = 0x22;                 //Версія НКЗІ не підтримується.
        public const byte nkiConnectionAborted = 0x23;                 //Обірвалося з’єднання з НКЗІ.
        public const byte nkiBlocked = 0x24;                 //НКЗІ заблокований.
        public const byte nkiInvalidAccess = 0x25;                 //Незадовільні умови доступу до НКЗІ.
        public const byte nkiDeviceNotInitialized = 0x26;                 //НКЗІ не ініціалізований.
        public const byte nkiPinRequired = 0x27;                 //Необхідно задати PIN-код.

        // Crypto errors. Помилки в криптографічному модулі.
        public const byte nkiUnsupportedCipher = 0x30;                 //Шифратор не підтримується.
        public const byte nkiUnsupportedHash = 0x31;                 //Геш-функція не підтримується.
        public const byte nkiUnsupportedDSign = 0x32;                 //ЕЦП не підтримується.
        public const byte nkiUnsupportedMode = 0x33;                 //Режим роботи шифратора не підтримується.
        public const byte nkiOutOfRange = 0x34;                 //Вихід за межі рангу (при пошуку сертифікатів).
        public const byte nkiInvalidKeyState = 0x35;                 //Неприпустимий стан ключа.
        public const byte nkiOperationNotInitialized = 0x36;                 //Операція не ініціалізована.
        public const byte nkiDataLenError = 0x37;                 //Невірна довжина даних, передана функції NKI.

        // Token errors. Помилки токена.
        public const byte nkiInvalidToken = 0x68;                 //Невірний токен.
        public const byte nkiTokenProtectedWithSign = 0x69;                 //Токен захищений підписом, а не MAC.

        // Key errors. Помилки ключа.
        public const byte nkiPrivateKeyIsAbsent = 0x60;                 //Відсутній секретний ключ.
        public const byte nkiKeyAlreadyLoaded = 0x61;                 //Ключ вже завантажений.
        public const byte nkiKeyIsAbsent = 0x62;                 //Відсутній запитуваний ключ.
        public const byte nkiKeysMismatch = 0x63;                 //Відкритий і секретний ключі не відповідають один одному.
        public const byte nkiIncorrectKey = 0x64;                 //Некоректний ключ.

        // Certificate errors. Помилки сертифікатів.
        public const byte nkiCertIsAbsent = 0x70;                 //Вказаний сертифікат не було знайдено.
        public const byte nkiCertNotLoaded = 0x71;                 //Сертифікати не були завантажені.
        public const byte nkiCertNotRecognized = 0x72;                 //Сертифікати упаковані невідомим алгоритмом.

        // Data integrity errors. Помилки цілісності даних.
        public const byte nkiInvalidMAC = 0x80;                 //Неправильний код цілісності.
        public const byte nkiInvalidSign = 0x81;                 //Неправильний електронний підпис.

        // Memory errors. Помилки пам’яті.
        public const byte nkiNotEnoughSpace = 0x90;                 //На НКЗІ немає місця для виконання операції.
        public const byte nkiBufferTooSmall = 0x91;                 //Буфер замалий для завантаження даних.

        // NKISrv errors. Помилки NKISrv.
        public const byte nkiServiceNotLoaded = 0xD0;                 //Помилка завантаження бібліотеки NKISrv.
        public const byte nkiMsgCrcError = 0xD1;                 //Помилка контрольної суми повідомлень NkiService.
        public const byte nkiServiceError = 0xD2;                 //Помилка роботи функції NKI.
        public const byte nkiInvalidFunctionName = 0xD3;                 //Невірне ім’я функції NKI.
        public const byte nkiSharedMemoryError = 0xD4;                 //Помилка роботи роздільної пам’яті.
        public const byte nkiInterconnectionFail = 0xD5;                 //Помилка міжпроцесної взаємодії.
        public const byte nkiServiceTimeOut = 0xD6;                 //Час чекання сплив.
        public const byte nkiInitMemoryError = 0xD7;                 //Помилка ініціалізації роздільної пам’яті.
        public const byte nkiServiceFail = 0xD8;                 //Помилка роботи служби NkiService.

        // Internal errors. Внутрішні помилки.
        public const byte nkiObsoletedFunction = 0xFA;                 //Дана функція більше не підтримується бібліотекою.
        public const byte nkiArgumentsBad = 0xFB;                 //Передані некоректні аргументи.
        public const byte nkiFunctionNotSupported = 0xFC;                 //Функція не може бути виконана на НКЗІ.
        public const byte nkiIOError = 0xFD;                 //Помилка вводу/виводу.
        public const byte nkiCryptoLibError = 0xFE;                 //Відбулася помилка в модулі криптографічних примітивів CRL.
        public const byte nkiFail = 0xFF;                 //Збій модуля.
        /// <summary>
        /// Returns Ukrainian text; most messages start with a space so they can be added straight
        /// after a prefix, but nkiTokenProtectedWithSign has no leading space.
        /// </summary>
        public static string GetError(byte nErrorCode)
        {
            // Known codes are checked first, so none of them ever reaches the PIN range test
            // below, even where it would also match.
            switch (nErrorCode)
            {
                case nkiOK: return " успішне завершення";
                case nkiInvalidContext: return " невірний контекст";
                case nkiTypeNotSupported: return " такий тип НКІ не підтримується";
                case nkiNotConnected: return " НКІ не був підключений";
                case nkiAlreadyUsed: return " Контекст вже використовується в інших цілях";
                case nkiCorruptedNKI: return " носій пошкоджений";
                case nkiCorruptedNKIorPassw: return " носій пошкоджений або вказаний некоректний пароль";
                case nkiUnsupportedVersion: return " версія носія не підтримується.";
                case nkiConnectionAborted: return " відбувся обрив з'єднання";
                case nkiBlocked: return " НКІ блокований";
                case nkiInvalidAccess: return " незадовільні умови доступу";
                case nkiDeviceNotInitialized: return " пристрій не ініціалізовано";
                case nkiPinRequired: return " потрібно ввести пін-код";
                case nkiUnsupportedCipher: return " шифратор не підтримується";
                case nkiUnsupportedHash: return " геш-функція не підтримується";
                case nkiUnsupportedDSign: return " ЕЦП не підтримується";
                case nkiUnsupportedMode: return " режим шифратора не підтримується";
                case nkiOutOfRange: return " вихід за межі рангу (при пошуку сертифікатів)";
                case nkiInvalidKeyState: return " неприпустимий стан ключа";
                case nkiOperationNotInitialized: return " операція не ініціалізована";
                case nkiDataLenError: return " помилка довжини даних";
                case nkiPrivateKeyIsAbsent: return " відсутній секретний ключ";
                case nkiKeyAlreadyLoaded: return " ключ вже завантажений";
                case nkiKeyIsAbsent: return " відсутній запрошуваний ключ";
                case nkiKeysMismatch: return " відкритий і секретний ключі не відповідають один одному";
                case nkiIncorrectKey: return " некоректний ключ";
                case nkiInvalidToken: return " невірний токен";
                case nkiTokenProtectedWithSign: return "токен захищений підписом (а не МАС)";
                case nkiCertIsAbsent: return " відсутній сертифікат";
                case nkiCertNotLoaded: return " сертифікати не завантажені";
                case nkiCertNotRecognized: return " сертифікати упаковані невідомим алгоритмом";
                case nkiInvalidMAC: return " невірний код цілісності";
                case nkiInvalidSign: return " невірний електронний підпис";
                case nkiNotEnoughSpace: return " на НКІ немає місця для виконання операції";
                case nkiBufferTooSmall: return " буфер замалий для завантаження даних";
                case nkiServiceNotLoaded: return " помилка завантаження бібліотеки";
                case nkiMsgCrcError: return " помилка контрольної суми повідомлень NkiService";
                case nkiServiceError: return " помилка роботи функції";
                case nkiInvalidFunctionName: return " невірне ім’я функції";
                case nkiSharedMemoryError: return " помилка роботи роздільної пам’яті";
                case nkiInterconnectionFail: return " помилка міжпроцесної взаємодії";
                case nkiServiceTimeOut: return " час чекання сплив";
                case nkiInitMemoryError: return " помилка ініціалізації роздільної пам’яті";
                case nkiServiceFail: return " помилка роботи служби NkiService";
                case nkiObsoletedFunction: return " дана функція більше не підтримується бібліотекою";
                case nkiArgumentsBad: return " передані некоректні аргументи";
                case nkiFunctionNotSupported: return " функція не може бути виконана на НКІ";
                case nkiIOError: return " помилка вводу/виводу";
                case nkiCryptoLibError: return " відбулася помилка в модулі криптографічних примітивів CRL";
                case nkiFail: return " збій модуля";
            }

            // Codes just above 0xE0 carry the number of PIN tries left in their low part.
            byte nPinErrorCode = 0xe0;
            // Byte arithmetic wraps, so for codes below 0xE0 this gives a large value; the check
            // that follows has to test the code itself, not just this difference.
            byte nPinErrorCode2 = (byte)(nErrorCode - nPinErrorCode);

            // Matches 0xE1 to 0xE9 only. For example 0xE3 gives 3 tries left; 0xE0 itself and 0xEA
            // and above fall through to the generic message.
            if (nErrorCode > nPinErrorCode && nPinErrorCode2 <= 9)
                return String.Format(" PIN-код КЗІ невірний. Залишилось спроб  {0}!", nPinErrorCode2);
            
            // Every other code, the wrapped values under 0xE0 included, gets the generic device
            // error text.
            return "Помилка засобу КЗИ";
        }
    }
}
