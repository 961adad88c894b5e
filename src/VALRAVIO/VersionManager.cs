/*
 * Holds static switches and settings for the app: dress-test, ranking and multiplayer toggles, a
 * version string and a fixed character count.
 */
namespace VALRAVIO{
    static class VersionManager{
            
        // ドレスに関するテスト
        public static bool AppDress = false;
        
                
        // ランキング
        public static bool AppRanking = false;
        
        // Version表記
        public static string AppVersion = "1.0.6";
        
        // キャラ数固定
        public static int AppChrNum = 6;
        
        // マルチプレイ
        public static bool AppMultiPlay = true;
        
        public static bool AppVariableView = true;

    }
}
