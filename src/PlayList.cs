/*
 * Carries the data for one playlist entry: the source to play, a thumbnail source, the path of an
 * info XML file and a title. All four are strings that start as null.
 */
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace SimpleSmoothStreaming
{
    /// <summary>
    /// 플레이리스트에 들어갈 정보입니다.
    /// </summary>
    public class PlayList
    {
        /// <summary>
        /// Every field starts null, so readers must handle an unset value; the setters store any
        /// string without checks.
        /// </summary>
        string playSource = null;
        string thumNailSource = null;
        string infoXmlPath = null;
        string title = null; // 플레이리스트명

        public string PlaySource
        {
            get { return playSource; }
            set { playSource = value; }
        }

        public string ThumNailSource
        {
            get { return thumNailSource; }
            set { thumNailSource = value; }
        }

        public string InfoXmlPath
        {
            get { return infoXmlPath; }
            set { infoXmlPath = value; }
        }

        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        public PlayList()
        {
 
        }
    }
}
