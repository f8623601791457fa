using System;
using UnityEngine;
using static DamageUtil;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using GTFOGlobalOffensive.Enums;

namespace GTFOGlobalOffensive.Utils
{
    public class ExplosionDamageUtils
    {
        /// <summary>
        /// Essentially a copy of GTFO's explosion damage util, but modified to attribute damage to a player.
        /// Prevents the numerous annoyances of functions responding to NULL agent, like radar pings.
        /// </summary>
        public static void AttributableExplosionDamageCapsule(Player.PlayerAgent sourceAgent, IDamageable sourceDamageable, Vector3 sourcePos, Vector3 sourceDir, float radius, float distanceMin, float distanceMax, float minDamage, float maxDamage, int targetMask, int blockMask, bool addForce, float explosionForce, ExplosionDamageType damageType = ExplosionDamageType.Bullet)
        {
            // The capsule runs from sourcePos to distanceMax along sourceDir.
            Vector3 point = sourcePos + sourceDir * distanceMax;
            int num = Physics.OverlapCapsuleNonAlloc(sourcePos, point, radius, s_tempColliders, targetMask);

            // Overlaps beyond the buffer size are dropped. This is only logged.
            if (num >= s_tempColliders.Length)
            {
                Debug.LogError((Il2CppSystem.Object)("Too many colliders in explosion: " + num.ToString()));
            }
            if (num <= 0)
            {
                return;
            }
            // A fresh search ID marks damageables already hit by this explosion. Each one takes
            // damage at most once, even when it has several colliders.
            IncrementSearchID();

            if (sourceDamageable != null)
            {
                //cast own searchID so that the source damagable has no chance of getting damaged by the explosion
                sourceDamageable.TempSearchID = SearchID;
            }

            // distanceMax must exceed distanceMin, or the falloff divides by zero. With min 2, max
            // 10 and distance 6, the falloff is 1 - 4/8 = 0.5. Targets inside min get full
            // falloff, and those past max get zero.
            float num2 = distanceMax - distanceMin;
            for (int i = 0; i < num; i++)
            {
                Collider collider = s_tempColliders[i];
                IDamageable damageComp = collider.GetComponent<IDamageable>();
                bool hasDamageComp = damageComp != null;

                Vector3 position = hasDamageComp ? damageComp.DamageTargetPos : collider.transform.position;

                Vector3 forward = position - sourcePos;

                //check if we should bother to see if the player would actually take damage
                float distance = forward.magnitude;

                forward.Normalize();

                //falloff for all damage types according to distance
                float num3 = 1f - Mathf.Clamp01((distance - distanceMin) / num2);
                if (hasDamageComp)
                {
                    IDamageable baseDamagable = damageComp.GetBaseDamagable();
                    RaycastHit raycastHit;

                    // Only blockMask is tested. The target is hit if nothing blocks the ray or if
                    // the first thing hit is the target's own collider.
                    bool isBlocked = Physics.Raycast(sourcePos, forward, out raycastHit, distance, blockMask);

                    bool shouldTakeDmg = (isBlocked && (UnityEngine.Object)raycastHit.collider == (UnityEngine.Object)collider) || !isBlocked;

                    //fail safe for enemies that have multiple colliders somehow
                    if (baseDamagable.TempSearchID != SearchID && shouldTakeDmg)
                    {
                        baseDamagable.TempSearchID = SearchID;

                        Mathf.Clamp01(Vector3.Dot(forward, sourceDir));

                        Vector3 vector = forward * explosionForce * num3;

                        //calculated damage
                        float num4 = minDamage + (maxDamage - minDamage) * num3;

                        // Damage scales linearly. With min 10, max 50 and falloff 0.5, damage is
                        // 10 + 40 * 0.5 = 30.
                        if (damageType == ExplosionDamageType.Bullet)
                        {
                            //Still using the generic DamageBullet() function. The proper response won't be shown but it's good enough for a mod
                            damageComp.BulletDamage(num4, sourceAgent, sourcePos, Vector3.up, Vector3.down, false, 1f, 1f);
                        }
                        else if (damageType == ExplosionDamageType.Glue)
                        {
                            damageComp.GlueDamage(num4);
                        }
                    }

                }
                else if (addForce)
                {
                    // Force is only applied to colliders without an IDamageable. Damageable
                    // targets receive no force here.
                    Rigidbody attachedRigidbody = collider.attachedRigidbody;
                    if (attachedRigidbody != null)
                    {
                        Mathf.Clamp01(Vector3.Dot(forward, sourceDir));
                        Vector3 velocityChange = forward * explosionForce * num3;

                        attachedRigidbody.AddForce(velocityChange, ForceMode.Impulse);
                    }
                }
            }
        }
    }
}
