/*
 * Runs an IHitTester once per HitTest call. It can follow a Transform, places the tester at
 * position plus offset turned by rotation, runs the query, maps each returned collider to its
 * registered target through HitManager and passes each to OnCollision before one OnCollisionEnd.
 * Subclasses override the two hooks and may set isCollisionEnd to stop the loop early. With
 * isPreviousHitTarget set, targets found by the previous call are skipped, so a target that stays
 * in range is handled only on the call where it first appears. The range owns its tester and
 * disposes it.
 */
namespace ZendaVel.Collision{
    using System;
    using System.Linq;
    using UnityEngine;

    class BaseRange : IDisposable, IHitRange{
        public Vector3    position;
        public Quaternion rotation        = Quaternion.identity;
        public Vector3    offset          = Vector3.zero;
        /// <summary>
        /// Despite its name, this is a rotation applied after rotation when the tester's
        /// orientation is built.
        /// </summary>
        public Quaternion transform       = Quaternion.identity;
        
        
        protected Transform  follow;
        protected IHitTester hitTester;
        protected bool isCollisionEnd;
        protected bool isPreviousHitTarget;
        protected IHitTarget[] previousHitTargetList;
        
        public BaseRange( IHitTester hitTester, Vector3 position ){
            this.hitTester = hitTester;
            this.position = position;
            this.rotation = Quaternion.identity;
        }

        public BaseRange( IHitTester hitTester, Vector3 position, Quaternion rotation ){
            this.hitTester = hitTester;
            this.position = position;
            this.rotation = rotation;
        }

        public BaseRange( IHitTester hitTester, Transform follow ){
            this.hitTester = hitTester;
            this.follow = follow;
            // follow must not be null, since its pose is read at once.
            this.position = this.follow.position;
            this.rotation = this.follow.rotation;
        }

        
        public virtual void HitTest(){
            // The follow target's pose is read again on each call, so the tester moves with it.
            if( this.follow != null ){
                this.position = this.follow.position;
                this.rotation = this.follow.rotation;
            }
            
            // With rotation 90 degrees about Z and offset (1, 0, 0), pos is (0, 1, 0), so the
            // tester sits one unit above position.
            Vector3 pos = this.rotation * this.offset; // 回転した位置
            Quaternion rot = this.rotation * this.transform;
            
            // hitTesterに情報を登録
            this.hitTester.position = this.position + pos;
            this.hitTester.rotation = rot;
            
            // hit test
            var hitList = this.hitTester.HitTest();

            IHitTarget[] previousHitTargets = null;
            if (isPreviousHitTarget) {
                // The array is sized to the hit list; entries after an early stop stay null and
                // are not treated as previous hits next time.
                previousHitTargets = new IHitTarget[hitList.Length];
            }

            // Reset on each call so a stop requested during the previous call does not carry over.
            isCollisionEnd = false;
            for( var i = 0; i < hitList.Length; ++i ){                
                if( isCollisionEnd ){ break; }
                
                var col = hitList[ i ];
                // The target is null for colliders not registered in HitManager; the base
                // OnCollision returns on null.
                var target = HitManager.GetHitTarget( col );

                //TURN連続ヒット防止
                if (isPreviousHitTarget) {
                    previousHitTargets[i] = target;
                    // A skipped target is still recorded above, so it stays skipped on each call
                    // for as long as it keeps overlapping.
                    if (previousHitTargetList != null && previousHitTargetList.Contains(target)) continue;
                }

                //TURNターンスキルの連続ヒット防止終了
                this.OnCollision( target );
            }

            // Called once per HitTest, even when nothing was hit.
            this.OnCollisionEnd();

            // When isPreviousHitTarget is off this stores null, so turning the flag on later
            // starts without any skipped targets.
            this.previousHitTargetList = previousHitTargets;
        }
        
        protected virtual void OnCollision( IHitTarget hitTarget ){
            if( hitTarget == null ){ return; }
        }
        protected virtual void OnCollisionEnd(){
        }
     
        protected bool IsWallStruct( IHitRange range, IHitTarget target ){
             
            return false;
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
                // The range disposes its tester, so one tester must not be shared between ranges.
                this.hitTester.Dispose();
                this.hitTester = null;
                this.previousHitTargetList = null;
            }

            this.disposed = true;
        }
        #endregion
    }
}
