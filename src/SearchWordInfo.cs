using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;

namespace niconicoSeigaGetter
{
    public class SearchWordInfo : INotifyPropertyChanged
    {
        #region 列挙型
        public enum ProcessingState
        {
            Waiting,
            Processing,
            Stopped,
            Finished
        }
        #endregion
        #region クラス変数
        private static int nLastIdentifier = 0;                 //最後に割り当てた識別子

        // Plain placeholder images, one colour per state, indexed by ProcessingState.
        private static readonly Image[] stateImages =
        {
            CreateStateImage(Color.Gray),
            CreateStateImage(Color.DodgerBlue),
            CreateStateImage(Color.Red),
            CreateStateImage(Color.LimeGreen)
        };
        #endregion
        #region インスタンス変数
        private int identifier;
        private string searchWord;
        private SearchType searchType;
        private int state;
        private string description;
        private int progress;
        private string folderPath;
        #endregion
        #region イベント
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
        #region プロパティ
        public int Identifier
        {
            get { return identifier; }
        }

        public string SearchWord
        {
            get { return searchWord; }
        }

        public SearchType SearchType
        {
            get { return searchType; }
        }

        //グリッドに表示する検索種別
        public string Type
        {
            get
            {
                switch (searchType)
                {
                    case SearchType.Tag:
                        return "タグ";
                    case SearchType.IllustratorList:
                        return "絵師";
                    default:
                        return "キーワード";
                }
            }
        }

        public int State
        {
            get { return state; }
            set
            {
                state = value;
                OnPropertyChanged("State");
                OnPropertyChanged("StateImage");
            }
        }

        public Image StateImage
        {
            get { return stateImages[state]; }
        }

        public string Description
        {
            get { return description; }
            set
            {
                description = value;
                OnPropertyChanged("Description");
            }
        }

        public int Progress
        {
            get { return progress; }
            set
            {
                progress = value;
                OnPropertyChanged("Progress");
            }
        }

        public string FolderPath
        {
            get { return folderPath; }
            set
            {
                folderPath = value;
                OnPropertyChanged("FolderPath");
            }
        }
        #endregion

        public SearchWordInfo(string searchWord, SearchType searchType)
        {
            identifier = Interlocked.Increment(ref nLastIdentifier);
            this.searchWord = searchWord;
            this.searchType = searchType;
            state = (int)ProcessingState.Waiting;
            description = "";
            progress = 0;
            folderPath = "";
        }

        //識別子を含めて複製する
        public object Clone()
        {
            // The event's subscribers (the grid) are not carried over to the copy.
            SearchWordInfo info = (SearchWordInfo)MemberwiseClone();
            info.PropertyChanged = null;
            return info;
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        //状態画像を作成
        private static Image CreateStateImage(Color color)
        {
            Bitmap bitmap = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                using (Brush brush = new SolidBrush(color))
                {
                    g.FillEllipse(brush, 2, 2, 12, 12);
                }
            }
            return bitmap;
        }
    }
}
