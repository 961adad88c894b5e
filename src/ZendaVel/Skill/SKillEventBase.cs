/*
 * Bundles what one skill event carries: skill data, origin and an optional follow transform set by
 * the constructor, plus a target and execution point left for callers.
 */
using UnityEngine;

namespace ZendaVel.Skill
{
    class SKillEventBase
    {
        public Vector3 execPoint;
        public Transform target;
        public Transform origin;
        public BaseSkillData skillData;
        public Transform follow;

        public SKillEventBase(BaseSkillData skillData, Transform origin, Transform follow = null)
        {
            this.skillData = skillData;
            this.origin = origin;
            this.follow = follow;
        }
    }
}
