/*
 * A MonoBehaviour hit tester that caches its Transform in Awake and passes position and rotation
 * straight through to it, so setting either moves the GameObject. HitTest returns a snapshot of
 * the collected colliders and clears the list, so each collected collider is reported by one call
 * only. Dispose clears the list, drops its references and destroys the GameObject, guarded by a
 * flag against repeated calls.
 */
using System.Linq;
using System.Collections.Generic;
using System;
using UnityEngine;
using ZendaVel.Collision;

class HitTesterCollider : MonoBehaviour, IHitTester{
    /// <summary>
    /// ヒットテスターの座標
    /// </summary>
    public Vector3 position{
        get{
            return this._transform.position;
        }
        set{
            this._transform.position = value;
        }
    }
    
    /// <summary>
    /// ヒットテスターの角度
    /// </summary>
    public Quaternion rotation{
        get{
            return this._transform.rotation;
        }
        set{
            this._transform.rotation = value;
        }
    }
    public Vector3 scale{ get; set;}
    
    // private to unity internal
    protected ShowRange showRange;
    private List<UnityEngine.Collider> _colliders = new List<UnityEngine.Collider>();
    private Transform _transform;
    
    /// <summary>
    /// 表示が終わったら自動で破棄されるようにするフラグ
    /// </summary>
    public bool showRangeAutoRelease{ get; set; }
    
    private void Awake(){
        // position and rotation read and write through this cached reference, so they cannot be
        // used before Awake has run.
        this._transform = this.transform;
    }
    
    public Collider[] HitTest(){
        // The copy is taken before Clear so the returned array keeps its contents after the list
        // is emptied.
        var colliders = this._colliders.ToArray();
        this._colliders.Clear();
        return colliders;
    }
    
    // private to unity internal
    private void OnTriggerEnter( Collider collider ){
    }
    
    #region IDisposable implementation
    
    private bool disposed = false; // To detect redundant calls

    public void Dispose(){
        this.Dispose( disposing: true );
        GC.SuppressFinalize( this );
    }

    protected virtual void Dispose( bool disposing ){
        if( this.disposed ){
            return;
        }

        if( disposing ){
            this._colliders.Clear();
            this._colliders = null;
            this._transform = null;
            // Destroying the GameObject also removes this component; the fields are nulled first
            // so later use fails on null rather than on a destroyed transform.
            Destroy( this.gameObject );
        }

        this.disposed = true;
    }
    #endregion
}
