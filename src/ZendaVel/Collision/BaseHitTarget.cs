/*
 * Base hit target wrapping a Collider. The constructor caches the collider's transform and
 * GameObject, registers the target in HitManager under the collider's hash and appends a running
 * serial number to the collider's name. Destroy raises OnDestroy and then disposes. Disposal
 * destroys the GameObject, unregisters from HitManager and clears subscribers and references,
 * running once only. A constructed target stays registered until it is disposed or HitManager is
 * reset.
 */
namespace ZendaVel.Collision{
    using System;
    using UnityEngine;

    class BaseHitTarget : IDisposable, IHitTarget{
        public BaseHitTarget( Collider collider, int type ){
            this.collider = collider;
            // collider must not be null, since its transform and GameObject are read at once.
            this.transform = collider.transform;
            this.gameObject = collider.gameObject;
            this.type = type;

            // ヒットテストターゲットを登録する         
            HitManager.AddHitTarget( this );
            
            // 識別番号をつける
            collider.name += " " + NameNumber;
            NameNumber++;
        }
        private static int NameNumber = 1;

        /// <summary>
        /// These are static fields, not constants, so their values can be changed at runtime.
        /// </summary>
        public static int HitTargetTypeReservedBase = -1; // システム予約 Base
        public static int HitTargetTypeReservedSkill = -2;// システム予約 Skill
        
        public Transform transform{ get; protected set; }
        public Collider collider{ get; protected set; }

        /// <summary>
        /// The game object
        /// </summary>
        public GameObject gameObject{ get; protected set; }
        public int type{ get; private set; }

        /// <summary>
        /// Gets or sets耐久力.
        /// </summary>
        public int endurance { get; set; }

        public int forceType { get; protected set; }

        public event Action OnDestroy;
        
        public void Destroy(){
            // The event is null when nothing has subscribed, so it is checked before invoking.
            if( this.OnDestroy != null ){
                this.OnDestroy();
            }
            this.Dispose();
        }

    
        #region IDisposable implementation

        private bool disposed = false; // To detect redundant calls
        
        public void Dispose(){
            this.Dispose( disposing: true );
            GC.SuppressFinalize( this );
        }

        protected virtual void Dispose( bool disposing ){
            if ( this.disposed ){
                return;
            }
            
            if ( disposing ){
                // Object.Destroy is deferred until the end of the frame, so the collider is still
                // available for RemoveHitTarget to recompute its hash key.
                UnityEngine.Object.Destroy( this.gameObject );
    
                HitManager.RemoveHitTarget( this );
                
                // Dispose called directly does not raise OnDestroy; only Destroy raises it before
                // reaching here.
                this.OnDestroy = null;
                
                this.transform = null;
                this.collider  = null; 
                this.gameObject  = null; 
            }
        
            this.disposed = true;
        }
        #endregion
    }
}
