using System;
using System.IO;

namespace niconicoSeigaGetter.Loggers
{
    //プログラムと同じフォルダのログファイルに書き込む
    public static class DebugLog
    {
        private static readonly object lockObject = new object();

        private static readonly string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "debug.log");

        public static void Info(string message)
        {
            // The worker thread writes here, so writes are serialised.
            lock (lockObject)
            {
                File.AppendAllText(filePath, DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + " [INFO] " + message + Environment.NewLine);
            }
        }
    }
}
