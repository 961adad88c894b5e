/*
 * Builds an IHitTester from a type code and range values; the Sphere code with exactly one value
 * gives a HitTesterSphere of that radius. Any other code or number of values returns null, so
 * callers must check the result.
 */
namespace ZendaVel.Collision{
    using System;

    /// <summary>
    /// ヒットテストクラスを生成するクラス
    /// </summary>
    class HitTesteCreater{
    
        public const int Sphere = 1; // 球

        #region Method

        /// <summary>
        /// ヒットテスターを作る
        /// </summary>
        /// <returns>ヒットテスター</returns>
        /// <param name="testerType">Tester type.</param>
        /// <param name="rangeValue">Range value.</param>
        public static IHitTester CreateHitTester( int testerType, float[] rangeValue ){
            IHitTester hitTester = null;

            switch( testerType ){
                case Sphere : {
                    if( rangeValue.Length == 1 ){
                        hitTester = new HitTesterSphere( rangeValue[ 0 ] );
                    }
                    break;
                }
            }
            
            return hitTester;
        }
        
        #endregion
    }
}
