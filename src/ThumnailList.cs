/*
 * Pairs a thumbnail path with an int PlaySecond. They start as an empty string and zero, and the
 * setters store any value unchecked.
 */
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace SimpleSmoothStreaming
{
    /// <summary>
    /// 플레이리스트에 들어갈 정보입니다.
    /// </summary>
    public class ThumnailList
    {
        string thumbnailPath = "";
        int playSecond = 0;

        public string ThumbnailPath
        {
            get { return thumbnailPath; }
            set { thumbnailPath = value; }
        }

        public int PlaySecond
        {
            get { return playSecond; }
            set { playSecond = value; }
        }

        public ThumnailList()
        {
 
        }
    }
}
