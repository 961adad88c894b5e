/*
 * Base for hit testers: it holds a position, rotation and scale that a caller sets before a query,
 * plus a ShowRange reference for subclasses. HitTest here returns null, so subclasses override it
 * with a real query; BaseRange reads the length of the result, so a tester used there must return
 * an array. Disposal uses a guard flag and leaves resource cleanup to overrides.
 */
namespace ZendaVel.Collision{
    using System;
    using UnityEngine;

    class BaseHitTester : IDisposable, IHitTester{
        
        public BaseHitTester(){
        }
       
        /// <summary>
        /// ヒットテスターの座標　指定がなければ無視
        /// </summary>
        public Vector3 position{ get; set; }

        /// <summary>
        /// ヒットテスターの向きを指定。指定がなければ無視
        /// </summary>
        public Quaternion rotation{ get; set; }
        
        /// <summary>
        /// ヒットテスターのサイズを指定。 指定がなければ無視
        /// </summary>
        public Vector3 scale{ get; set; }
        
        /// <summary>
        /// 表示が終わったら自動で破棄されるようにするフラグ
        /// </summary>
        public bool showRangeAutoRelease{ get; set; }

        protected ShowRange showRange;

        
        /// <summary>
        /// ヒットテスター自身でヒットテストを行い、結果をColliderで返却する
        /// </summary>
        public virtual Collider[] HitTest(){
            return null;
        }
        
        #region IDisposable implementation
        
        /// <summary>
        /// The flag is private, so a subclass overriding Dispose(bool) must call the base method to
        /// mark the object disposed, as HitTesterSphere does.
        /// </summary>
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
            }

            this.disposed = true;
        }

        #endregion
    }
}
