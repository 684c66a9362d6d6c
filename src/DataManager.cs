using System;
using System.IO;

namespace niconicoSeigaGetter
{
    //アカウント情報と保存先フォルダを保持する(プログラム実行中のみ)
    public class DataManager
    {
        private static readonly DataManager instance = new DataManager();

        #region インスタンス変数
        private string mailAddress;
        private string password;
        private string folderPath;
        #endregion
        #region プロパティ
        public string MailAddress
        {
            get { return mailAddress; }
            set { mailAddress = value; }
        }

        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        public string FolderPath
        {
            get { return folderPath; }
            set
            {
                // SearchForm appends the search word straight to this path, so it always ends
                // with a separator.
                folderPath = value.EndsWith(Path.DirectorySeparatorChar.ToString()) ? value : value + Path.DirectorySeparatorChar;
            }
        }
        #endregion

        private DataManager()
        {
            mailAddress = "";
            password = "";
            FolderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "images");
        }

        public static DataManager GetInstance()
        {
            return instance;
        }
    }
}
