/*
 * Supplies a Russian text table by passing a fixed English-to-Russian dictionary to Translator,
 * which returns the Russian value for an exact English key and falls back to the English text when
 * a key is absent or its value is blank.
 */
using System.Collections.Generic;

namespace AppUpdater.Translations
{
    /// <summary>
    /// Public and parameterless, so it can be created anywhere a Translator is expected, just like
    /// the other translations.
    /// </summary>
    public class RussianTranslation : Translator
    {
        /// <summary>
        /// Lookup is exact, so the version entry here only matches callers that pass "Handheld
        /// Reader Update - Version: {0}" with its placeholder. Format entries are filled by
        /// String.Format, e.g. "{0} {1} need update" with 3 and "файлов" gives "Возможно обновление
        /// 3 файлов". A repeated key in this initializer would make Add throw ArgumentException
        /// when the object is constructed, and an index beyond the supplied arguments throws
        /// FormatException.
        /// </summary>
        public RussianTranslation()
            : base(new Dictionary<string, string>()
            {
                { "Update complete", "Обновление завершено" },
                { "Update complete!", "Обновление завершено!" },
                { "Temporary directory:", "Временный каталог:" },
                { "Success", "Успех" },
                { "Source directory doesn't exists or cannot be found: {0}", "Исходный каталог не существует или не может быть найден: {0}" },
                { "Server returned empty response", "Сервер вернул пустой ответ" },
                { "Provided temporary directory doesn't exists", "Временный каталог не существует" },
                { "No response from the server", "Нет ответа от сервера" },
                { "Invalid program directory specified", "Неверно указан каталог программы" },
                { "Install", "Установить" },
                { "files", "файлов" },
                { "Copied '{0}' file from old installation directory: {1}", "Скопирован файл '{0}' из старого каталога установки: {1}" },
                { "Copied '{0}' directory from old installation directory: {1}", "Скопирован каталог '{0}' из старого каталога установки: {1}" },
                { "file", "файл" },
                { "Error while launching application!", "Ошибка при запуске основного приложения!" },
                { "Error while downloading data", "Ошибка при загрузке данных" },
                { "Error during update", "Ошибка обновления" },
                { "Downloading {0}...", "Загрузка {0}..." },
                { "Cannot write to: {0}", "Ошибка записи: {0}" },
                { "Cannot launch main application!", "Ошибка запуска основного приложения!" },
                { "Cannot connect to remote server. Please check your internet connection", "Не удается подключиться к удаленному серверу. Пожалуйста, проверьте соединение с интернетом" },
                { "Aborted", "Отменено" },
                { "Abort", "Отмена" },
                { "{0} {1} need update", "Возможно обновление {0} {1}" },
                { "Update", "Обновление" },
                { "Handheld Reader Update - Version: {0}", "Handheld Reader Update - Версия: {0}" },
                { "Downloading...", "Загрузка..." },
                { "{0} copied", "{0} скопирован" },
                { "Handheld Reader update not found", "Handheld Reader - обновления не найдены" },
                { "Handheld Reader update found", "Handheld Reader - найдены обновления" },
                { "Download .NET 4.5", "Скачать .NET 4.5" },
                { "Retry?", "Повторить попытку?" }
            })
        {
        }
    }
}
