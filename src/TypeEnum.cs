namespace SimpleSmoothStreaming
{
    /// <summary>
    /// The kinds the info XML names. Enum.Parse matches the names exactly.
    /// </summary>
    public class TypeEnum
    {
        public enum CONVERT_STATE
        {
            READY,
            RUNNING,
            COMPLETE,
            ERROR
        }

        // 0 : 재생전광고 1 : 재생후광고
        public enum PositionType
        {
            None = -1,
            Begin = 0,
            End = 1
        }

        public enum AdType
        {
            None,
            Image,
            Movie
        }

        public enum PlayMode
        {
            None,
            Vod,
            Live
        }

        public enum WaterMarkType
        {
            None,
            Image
        }
    }
}
