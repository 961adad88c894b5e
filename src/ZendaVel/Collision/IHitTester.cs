/*
 * A disposable tester placed by position and rotation, whose HitTest returns the colliders inside
 * its range.
 */
namespace ZendaVel.Collision{
    using System;
    using UnityEngine;

    /// <summary>
    /// ヒットテストを行い、結果をColliderで返却する
    /// </summary>
    public interface IHitTester : IDisposable{
        Vector3 position{ get; set; }
        Quaternion rotation{ get; set; }
        bool showRangeAutoRelease{ get; set; }
        Collider[] HitTest();
    }
}
