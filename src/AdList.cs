/*
 * Holds one ad entry as four settable values (position, ad type, path and interval) and has no
 * behaviour of its own. Each property reads and writes its backing field as is.
 */
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace SimpleSmoothStreaming
{
    public class AdList
    {
        TypeEnum.PositionType position = TypeEnum.PositionType.None;
        TypeEnum.AdType adType = TypeEnum.AdType.None;
        string path = null;
        /// <summary>
        /// Starts at 1 while the other fields start at None or null; the setter accepts any int,
        /// zero and negatives included.
        /// </summary>
        int interval = 1;

        public TypeEnum.PositionType Position
        {
            get { return position; }
            set { position = value; }
        }

        public TypeEnum.AdType AdType
        {
            get { return adType; } 
            set { adType = value; }
        }
        
        public string Path
        {
            get { return path; } 
            set { path = value; }
        }

        public int Interval
        {
            get { return interval; }
            set { interval = value; }
        }

        public AdList()
        {
 
        }
    }
}
