/*
 * Sphere hit tester: HitTest returns every collider overlapping a sphere of the set radius at the
 * tester's position, checking all layers and ignoring rotation and scale. Disposal also disposes
 * any attached ShowRange before the base cleanup.
 */
namespace ZendaVel.Collision{
    using UnityEngine;

    /// <summary>
    /// 球内の当たり判定を実現ヒットテスター
    /// </summary>
    class HitTesterSphere : BaseHitTester{
        public float radius = 0.5f;
        
        public HitTesterSphere( float radius ){
            this.radius = radius;
        }

        public override UnityEngine.Collider[] HitTest(){
            var cols = Physics.OverlapSphere( this.position, this.radius );
            return cols;
        }
        
        protected override void Dispose( bool disposing ){
            if( disposing ){
                if( showRange != null ){
                    showRange.Dispose();
                }
                showRange = null;
            }

            base.Dispose( disposing );
        }

    }
}
