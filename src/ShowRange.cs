/*
 * Draws hit ranges for debugging using pooled GameObjects instantiated from a resource, with one
 * stack per RangeType. InitializePool must run before GetShowRange or ReleaseShowRangeObject,
 * since both index showRangePool. GetShowRange pops a pooled instance or creates one, names it
 * with its creation index and activates it. Show places, scales and reveals it for one second,
 * after which Update hides the renderer and, if auto release was requested, returns it to its
 * pool. CleanPool drops the dictionary without destroying the pooled objects.
 */
using System;
using System.Collections.Generic;
using ZendaVel.TScreen;
using ZendaVel.Collision;
using UnityEngine;

using ZendaVel.Helper;

class ShowRange : MonoBehaviour{
    private static bool ShowRadar = false;
    private static bool ShowMagicBall = false;
    private static bool ShowSkill = false;
    
    /// <summary>
    /// A single counter shared by all range types; it rises only when a new instance is created, so
    /// a reused pooled instance keeps its earlier number.
    /// </summary>
    private static int createIndexLast = 0;
    private static Dictionary<RangeType, Stack<ShowRange>> showRangePool;
    
    private Renderer render;
    private float endTime;
    
    private RangeType rangeType;
    public float[] showValues;
    
    // オートリリース
    private bool autoRelease;
    
    private int createIndex;
    /// <summary>
    /// Only RangeType.Sphere has a case, so callers must pass Sphere; any other type leaves
    /// showRange null and the index assignment below throws.
    /// </summary>
    private static ShowRange CreateShowRange( RangeType rangeType ){
        ShowRange showRange = null;

        switch( rangeType ){
            case RangeType.Sphere : {
                showRange = CreateGO( "Test/sphere" );
                break;
            }
        }
        
        showRange.createIndex = createIndexLast;
        createIndexLast++;
        
        return showRange;
    }
    
    private static ShowRange CreateGO( string res ) {
        // The loaded asset is cast to GameObject after instantiation, so the resource at this path
        // must be a GameObject prefab.
        UnityEngine.Object o = Resources.Load( res );
        GameObject go = (GameObject)Instantiate( o );
        
        ShowRange showRange = go.AddComponent<ShowRange>();
        // Show and Update both use this renderer, so the prefab must carry a Renderer component.
        showRange.render = go.GetComponent<Renderer>();
        
        //描画レイヤーを指定
        //sceneonlyにすること
        if (LogSelect.showRangeOnlyScene){
            // When the LogSelect flag is on, the instance is moved to the debug scene-only layer.
            go.layer = CameraLayer.DebugSceneOnly;
        }
                    
        return showRange;
    }

    // ShowRangeをまとめて初期化
    public static void InitializePool(){
        showRangePool = new Dictionary<RangeType, Stack<ShowRange>>();
        
         // Enum.GetValues yields every RangeType value, so each type gets a stack and the lookups
         // in GetShowRange and ReleaseShowRangeObject find a key.
         var values = Enum.GetValues( typeof( RangeType ) );
        
        
        foreach( RangeType rangeType in values ){
            showRangePool[ rangeType ] = new Stack<ShowRange>();
        }
    }

    public static void CleanPool(){

        // Pooled instances are not destroyed here; after this call the pool methods fail until
        // InitializePool runs again.
        showRangePool.Clear();
        showRangePool = null;
    }

    public static ShowRange GetShowRange( RangeType rangeType, string name="ShowRange" ){
        ShowRange showRange = null;
        
        Stack<ShowRange> pool = showRangePool[ rangeType ];
        if( pool.Count > 0 ){
            showRange = pool.Pop();
        }else{
            showRange = CreateShowRange( rangeType );
        }

        // With the default name and creation index 3, the object is named "ShowRange 3".
        showRange.transform.name = name + " " + showRange.createIndex;
        showRange.transform.gameObject.SetActive( true );
        
        return showRange;
    }

    public static void ReleaseShowRangeObject( ShowRange showRange ){
        // Unity does not call Update on inactive objects, so deactivating here keeps an
        // auto-released instance from being pushed again on later frames.
        showRange.transform.gameObject.SetActive( false );            
        
        var rangeType = showRange.rangeType;
        var pool = showRangePool[ rangeType ];
        pool.Push( showRange );
    }

    private bool disposed = false; // To detect redundant calls

    private void Update(){
        // endTime is set by Show to one second after it was called, so the renderer is hidden on
        // the first frame after that second.
        if( Time.time > this.endTime ){
            this.render.enabled = false;
            
            if( autoRelease ){
                ReleaseShowRangeObject( this );
            }
        }
    }

    public void Show( Vector3 position, float[] values, bool autoRelease=false ){
        this.showValues = values;
        this.autoRelease = autoRelease;
        // The range stays visible for one second of game time from this call.
        this.endTime = Time.time + 1f;
        this.render.enabled = true;
        
        switch( rangeType ){
            case RangeType.Sphere : {
                float radius = values[ 0 ];
                this.transform.position = position;
                // The scale is twice the radius: radius 1.5 gives a uniform scale of 1.5 / 0.5 =
                // 3.
                this.transform.localScale = Vector3.one * radius / 0.5f;
                break;
            }
        }
    }

    #region IDisposable implementation

    public void Dispose(){
        this.Dispose( disposing: true );
        GC.SuppressFinalize( this );
    }

    protected virtual void Dispose( bool disposing ){
        if( this.disposed ){
            return;
        }

        if( disposing ){
            showValues = null;
            render = null;
            // The GameObject is destroyed after a 0.5 second delay.
            Destroy( this.gameObject, 0.5f );
        }

        this.disposed = true;
    }
    #endregion
}
