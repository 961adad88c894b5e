/*
 * A hittable object with its transform, collider, type number, writable endurance, a Destroy call
 * and its event.
 */
namespace ZendaVel.Collision{
    using System;
    using UnityEngine;

    /// <summary>
    /// ヒットテストの対象
    /// </summary>
    public interface IHitTarget{
        Transform transform{ get; }
        Collider collider{ get; }
        int type{ get; }
        int endurance{ get; set; }
        event Action OnDestroy;
        void Destroy();
    }
}
