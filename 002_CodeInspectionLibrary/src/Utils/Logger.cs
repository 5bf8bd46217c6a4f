/*
 * Writes timestamped, coloured messages to the console, filtered by level settings that are read
 * from environment variables on every call. Each public method checks ShouldLog before writing, so
 * a change to the environment takes effect at once.
 */
using System;

namespace CodeInspection.Library.Utils
{
    /// <summary>
    /// 用於記錄應用程式運行時訊息的靜態類
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// ShouldLog compares levels numerically, so this declaration order matters: Debug is
        /// lowest and None is highest.
        /// </summary>
        public enum LogLevel
        {
            Debug,
            Info,
            Warning,
            Error,
            None
        }
        
        /// <summary>
        /// 獲取配置的日誌級別
        /// </summary>
        private static LogLevel GetConfiguredLogLevel()
        {
            string logLevelStr = Environment.GetEnvironmentVariable("LOG_LEVEL");
            
            if (string.IsNullOrEmpty(logLevelStr))
            {
                return LogLevel.Info; // 預設日誌級別
            }
            
            // Parsing ignores case, so info and INFO both work, and numeric text such as 3 parses
            // as Error. A name that is not recognised falls back to Info, the same as an unset
            // variable.
            if (Enum.TryParse(logLevelStr, true, out LogLevel level))
            {
                return level;
            }
            
            return LogLevel.Info;
        }
        
        /// <summary>
        /// 檢查當前日誌級別是否應該被記錄
        /// </summary>
        private static bool ShouldLog(LogLevel level)
        {
            // 檢查特定日誌級別的環境變數
            string specificEnvVar = $"LOG_{level.ToString().ToUpper()}";
            // A per-level variable such as LOG_WARNING overrides the global level. The value true,
            // in any case, enables that level, and any other non-empty value disables it.
            string specificEnvValue = Environment.GetEnvironmentVariable(specificEnvVar);
            
            if (!string.IsNullOrEmpty(specificEnvValue))
            {
                return specificEnvValue.ToLower() == "true";
            }
            
            // 檢查全局日誌級別
            var configuredLevel = GetConfiguredLogLevel();
            // Example: with LOG_LEVEL set to Warning, Info is suppressed and Error is written.
            // With None, nothing is written unless a per-level variable enables it.
            return level >= configuredLevel && configuredLevel != LogLevel.None;
        }
        
        /// <summary>
        /// 獲取時間戳格式化字符串
        /// </summary>
        private static string GetTimestamp() 
        {
            // Uses local time with millisecond precision.
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
        }
        
        /// <summary>
        /// 將日誌訊息輸出到控制台
        /// </summary>
        private static void WriteToOutput(string level, string message, ConsoleColor color)
        {
            // The colour is reset after each line so that later console output is not tinted.
            Console.ForegroundColor = color;
            Console.WriteLine($"[{GetTimestamp()}] {level}: {message}");
            Console.ResetColor();
        }
        
        /// <summary>
        /// 記錄調試訊息
        /// </summary>
        public static void Debug(string message)
        {
            if (ShouldLog(LogLevel.Debug))
            {
                WriteToOutput("DEBUG", message, ConsoleColor.Gray);
            }
        }

        /// <summary>
        /// 記錄一般訊息
        /// </summary>
        public static void Info(string message)
        {
            if (ShouldLog(LogLevel.Info))
            {
                WriteToOutput("INFO", message, ConsoleColor.White);
            }
        }

        /// <summary>
        /// 記錄警告訊息
        /// </summary>
        public static void Warning(string message)
        {
            if (ShouldLog(LogLevel.Warning))
            {
                WriteToOutput("WARNING", message, ConsoleColor.Yellow);
            }
        }

        /// <summary>
        /// 記錄錯誤訊息
        /// </summary>
        public static void Error(string message)
        {
            if (ShouldLog(LogLevel.Error))
            {
                WriteToOutput("ERROR", message, ConsoleColor.Red);
            }
        }
        
        /// <summary>
        /// 記錄異常和錯誤訊息
        /// </summary>
        public static void Error(string message, Exception ex)
        {
            if (ShouldLog(LogLevel.Error))
            {
                WriteToOutput("ERROR", message, ConsoleColor.Red);
                // The exception is written as two more lines, first its type and message, then its
                // stack trace, all covered by the single level check above.
                WriteToOutput("ERROR", $"Exception: {ex.GetType().Name}: {ex.Message}", ConsoleColor.Red);
                WriteToOutput("ERROR", $"StackTrace: {ex.StackTrace}", ConsoleColor.Red);
            }
        }
    }
}
