/*
 * Holds static debug flags; ShowRange reads showRangeOnlyScene to move its instances to a
 * scene-only layer.
 */
namespace ZendaVel.Helper{
    class LogSelect{
        public LogSelect(){
        }

        public static bool showRange = true;// ShowRangeを表示する
        public static bool showRangeOnlyScene = true;// ShowRangeをSceneOnlyにしてシーン専用にする
        public static bool skillExecInfo = true;
        public static bool skillCollisionInfo = true;
    }
}
