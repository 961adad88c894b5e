/*
 * Sets up the UI once, either from the static constructor or from an explicit Init call. It
 * creates a root GameObject with a child carrying a UICamera, then derives the world length of one
 * pixel and the screen centre. Init returns at once after UIRoot is set. The pixel length reads
 * _UICamera, which only GetUICamera assigns, so that camera must be set before that line runs.
 */
namespace ZendaVel.Layout{
    using UnityEngine;
    
    /// <summary>
    /// UIをコントロールするクラス
    /// </summary>
    public static class LayoutController{
        private static bool isInit;
        public static Transform UIRoot;
        public static float LengthByPixel;
        public static Vector2 Center;
        public static Vector2 ScreenZeroPoint;

        private static UICamera _UICamera;
        
        static LayoutController(){
            Init();
        }
        
        public static void Init(){
            if( UIRoot != null ){ return; }

            GameObject uiRoot = new GameObject( "UI Object Root" );
            UIRoot = uiRoot.transform;
            
            GameObject uiCameraGO = new GameObject( "UI Camera" );
            uiCameraGO.transform.parent = UIRoot;
            UICamera uiCamera = uiCameraGO.AddComponent<UICamera>();
            uiCamera.Init( UIRoot );
            
            // The world X distance between screen pixels 0 and 1: if they map to x 0 and 0.01,
            // LengthByPixel is 0.01.
            LengthByPixel = _UICamera.Camera.ScreenToWorldPoint( new Vector3( 1, 0, 0 ) ).x - _UICamera.Camera.ScreenToWorldPoint( Vector3.zero ).x;

            // Screen.width and Screen.height are integers, so the halves are truncated: widths
            // 1334 and 1335 both give 667.
            Center = new Vector2( Screen.width / 2, Screen.height / 2 );
            // With a centre of (667, 375) and LengthByPixel 0.01, this gives (6.67, 3.75).
            ScreenZeroPoint = new Vector2( Center.x * LengthByPixel, Center.y * LengthByPixel );
            
            Debug.Log(LengthByPixel);
        }

        public static UICamera GetUICamera(UICamera cam=null){
            // The first non-null camera passed in is kept and later arguments are ignored; a null
            // argument while unset leaves the result null.
            if( LayoutController._UICamera == null ){
                LayoutController._UICamera = cam;
            }
            
            return LayoutController._UICamera;
        }
    }
}
