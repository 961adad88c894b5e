/*
 * Provides a static development helper whose one method accepts a message string and has an empty
 * body.
 */
namespace Assets.Script.ZendaVel{
    static class DevelopHelper{
        public static void NOT_ACTUAL_LOADED( string msg ){
        }    
    }
}
