/*
 * Keeps a single shared normaliser whose settings (mode, peak and RMS target levels, optional
 * data-rate limit) are read and written through static properties guarded by one lock. Levels are
 * clamped into [-96, 0] dB and the rate limit into [100, 100000] bit/s before they are stored. A
 * second lock serialises start-up and shutdown of the native library through Module1 calls. The
 * static constructor sets every limit and creates the instance before any static member can be
 * used, so the properties never see a null instance.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace SLFolderScaner.Audio
{
    /// *********************************************************************
    /// Обработчик обработчиков выравнивания уровней звука
    /// *********************************************************************
    public partial class SoundLevelNormalizer : IFileContentProcessor, IFileContentProcessor2, IDisposable
    {
        /// *********************************************************************
        /// Диапазон определения уровней звука в дБ
        /// *********************************************************************
        public static double dBSoundLevelMin;
        public static double dBSoundLevelMax;

        /// *********************************************************************
        /// Диапазон определения уровней звука в типовых метриках dB LUFS
        /// *********************************************************************
        public static double dBSoundLevelBS1770Min;
        /// <summary>
        /// truncateLevel clamps only against dBSoundLevelMin and dBSoundLevelMax, so these LUFS
        /// bounds and the default do not limit LevelForMax, LevelForRms or CurrentLevel.
        /// </summary>
        public static double dBSoundLevelBS1770Max;
        public static double dBSoundLevelBS1770Default;

        // Границы поддерживаемых феймов данных
        public static uint MinDataRate;
        /// <summary>
        /// Both bounds are in bit/s and are applied only by the DataRateLimit setter.
        /// </summary>
        public static uint MaxDataRate;

        /// *********************************************************************
        /// Этот обработчик синглтон, т.к. он задействует обработчик LAN, который 
        /// не поддерживает множественность обработчиков.
        /// *********************************************************************
        public static IFileContentProcessor2 Instance { get { return _instance; } }

        /// *********************************************************************
        /// Статические свойства экземпляра обработчика
        /// *********************************************************************
        public static NormalizationMode Mode { get { lock (_settingsLock) return _instance._mode; } set { lock (_settingsLock) _instance._mode = value; } }

        /// *********************************************************************
        /// Уровень при нормализации максимальных пиков (в дБ)
        /// *********************************************************************
        public static double LevelForMax { get { lock (_settingsLock) return _instance._levelMax; } set { value = truncateLevel(value); lock (_settingsLock) _instance._levelMax = value; } }

        /// *********************************************************************
        /// Уровень при нормализации эффективных значений (в дБ)
        /// *********************************************************************
        public static double LevelForRms { get { lock (_settingsLock) return _instance._levelRms; } set { value = truncateLevel(value);  lock (_settingsLock) _instance._levelRms = value; } }

        /// *********************************************************************
        /// Текущие уровни при режимах обработки
        /// *********************************************************************
        public static double CurrentLevel { get { lock (_settingsLock) return _instance._mode == NormalizationMode.Max ? _instance._levelMax : _instance._levelRms; } set { value = truncateLevel(value);  lock (_settingsLock) { if (_instance._mode == NormalizationMode.Max) _instance._levelMax = value; else _instance._levelRms = value; } } }

        /// *********************************************************************
        /// Оптимизировать ли для данной скорости передачи данных в канале
        /// *********************************************************************
        public static uint? DataRateLimit 
        { get { lock (_settingsLock) return _instance._dataRateLimit; } 
            // A null value means no limit and is stored as null; only a non-null value is clamped.
            set {
                // Если ограничение включено, но есть выход за диапазон, то отсекаем до границ
                if (value != null)
                {
                    // For example, 50 is stored as 100 and 200000 as 100000, while 64000 is kept
                    // unchanged.
                    if (value.Value < MinDataRate) { Debug.Assert(true); value = MinDataRate; }
                    else
                        if (value.Value > MaxDataRate) { Debug.Assert(true); value = MaxDataRate; }
                }

                // Clamping runs outside the lock; only the final store is synchronised with
                // readers.
                lock (_settingsLock) _instance._dataRateLimit = value; 
            } 
        }


        /// *********************************************************************
        /// Инициализация элемента обработки
        /// *********************************************************************
        public static void InitializeProcessor()
        {
            // Обработка требует последовательного доступа, так как используется нативная библиотека
            lock (_nativeLock)
            {
                // The int returned by Module1.alg is passed straight to Module1.aiv inside one
                // lock, so no other InitializeProcessor or FinalizeProcessor call can run between
                // the two native calls.
                int lVerInt32 = Module1.alg();
                Module1.aiv(lVerInt32);
            }
        }

        /// *********************************************************************
        /// Деинициализация элемента обработки
        /// *********************************************************************
        public static void FinalizeProcessor()
        {
            // Обработка требует последовательного доступа, так как используется нативная библиотека
            lock (_nativeLock)
            {
                // This takes the same _nativeLock as InitializeProcessor, while the settings use
                // _settingsLock, so reading or changing parameters never waits for the native calls.
                Module1.alf();
            }
        }




        #region Статические поля
        // Экземпляр синглтон
        private static readonly SoundLevelNormalizer _instance;

        // Объект лок для обработки экземпляра обработчика
        private static readonly Object _nativeLock;

        // Объект лок для синхронизации обращений к параметрам класса 
        private static readonly Object _settingsLock;
        #endregion //Статические поля 




        #region Поля экземпляра
        /// <summary>
        /// Until set, the mode holds the enum's default value, both levels hold 0.0 (equal to
        /// dBSoundLevelMax), and the rate limit is null, meaning no limit.
        /// </summary>
        private NormalizationMode _mode;
        private double _levelMax;
        private double _levelRms;
        private uint? _dataRateLimit;
        #endregion //Поля экземпляра




        #region Конструктор
        /// <summary>
        /// Being private, this constructor only runs once, from the static constructor, which is
        /// what keeps the instance single.
        /// </summary>
        SoundLevelNormalizer() { }
        #endregion //Конструктор




        #region Инициализация

        /// *********************************************************************
        /// Статический конструктор
        /// *********************************************************************
        static SoundLevelNormalizer()
        {
            // Пределы дополнительного сдвига
            MinDataRate = 100; //бит/с
            MaxDataRate = 100000; //бит/с

            // Общие диапазоны уровней
            dBSoundLevelMin = -96;
            dBSoundLevelMax = 0;

            // Уровни в метрике dB LUFS
            dBSoundLevelBS1770Min = -36;
            dBSoundLevelBS1770Max = -6;
            // The default level inside that range; new FolderSettings start with it.
            dBSoundLevelBS1770Default = -23;


            // The runtime finishes the static constructor before any static member is used, so
            // creating the instance ahead of the locks still leaves both locks ready before any
            // property or method needs them.
            _instance = new SoundLevelNormalizer();

            _nativeLock = new Object();
            _settingsLock = new Object();
        }
        #endregion //Инициализация 




        #region Private вспомогательные методы
        /// *********************************************************************
        /// Приведение уровней к допускаемой размерности
        /// *********************************************************************
        static double truncateLevel(double value)
        {
            // Clamps to [dBSoundLevelMin, dBSoundLevelMax]: -120 gives -96 and 3 gives 0, with a
            // debug assertion firing in debug builds. NaN fails both comparisons, so it is
            // returned unchanged.
            if (value < dBSoundLevelMin)
            {
                Debug.Assert(false);
                return dBSoundLevelMin;
            }
            else if (value > dBSoundLevelMax)
            {
                Debug.Assert(false);
                return dBSoundLevelMax;
            }
            else
                return value;
        }

        void releaseResources()
        {
        }
        #endregion //Private вспомогательные методы

        #region Пути к файлам
        static string makeSLIniFilePath(string fileName)
        {
            // Only the extension is swapped, so "song.wav" becomes "song.SLIni" in the same
            // folder.
            return System.IO.Path.ChangeExtension(fileName, ".SLIni");
        }
        #endregion //Пути к файлам



        #region Вспомогательные функции
        /// <summary>
        /// Formats a duration in seconds as a TimeSpan string with the fractional part's trailing
        /// zeros removed.
        /// </summary>
        static string TimeStr(double seconds)
        {
            string result = null;
            TimeSpan T = TimeSpan.FromSeconds(seconds);

            result = T.ToString();
            // For spans under one day, a '.' appears only before the fraction: 1.5 s gives
            // "00:00:01.5000000", which is trimmed to "00:00:01.5", and 2 s gives "00:00:02",
            // which has no '.' and is returned as is.
            if (result.IndexOf('.') > 0)
            {
                while (result.EndsWith("0"))
                    result = result.TrimEnd(new char[] { '0' });
                // When the whole fraction was zeros, the dot left at the end is removed as well.
                if (result.EndsWith("."))
                    result = result.TrimEnd(new char[] { '.' });
            }
            return result;
        }
        #endregion //Вспомогательные функции



        #region IDisposable Support
        protected virtual void Dispose(bool disposing)
        {
            // Only the disposing path does any work; with no finalizer in the class, a call with
            // false does nothing.
            if (disposing)
            {
                releaseResources();
            }
        }

        // Этот код добавлен для корректной реализации шаблона высвобождаемого класса.
        public void Dispose()
        {
            // Не изменяйте этот код. Разместите код очистки в Dispose(ByVal disposing As Boolean) выше.
            Dispose(true);
            // This stops a finalizer from running cleanup a second time after Dispose.
            GC.SuppressFinalize(this);
        }
        #endregion //IDisposable Support
    }
}
