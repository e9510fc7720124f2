/*
 * Hides or destroys its object when a countdown started on enable runs out or when its particle
 * system stops being alive. onDestroy is raised first, and onStart is raised on every enable.
 */
using UnityEngine;
using UnityEngine.Events;

namespace WELVARIO.Fortune
{
    public class ParticleSystemAutoDestroy : MonoBehaviour
    {
        private ParticleSystem ps;
        public bool isDestroy;
        public UnityEvent onStart;
        public UnityEvent onDestroy;
        /// <summary>
        /// A negative value turns the countdown off, and only the particle check applies.
        /// </summary>
        public float forceDestroyAfter = -1;
        private float currentTime;
        public void Start() {
            ps =  GetComponent<ParticleSystem>();
        }

        private void OnEnable()
        {
            // Reset on every enable, so an object that was hidden and shown again restarts the
            // full countdown.
            currentTime = forceDestroyAfter;
            onStart.Invoke();
        }

        public void Update()
        {
            // With forceDestroyAfter 2, the object is removed on the first frame after about 2 s,
            // even while particles are still alive.
            if (currentTime >= 0)
            {
                currentTime -= Time.deltaTime;
                if (currentTime <= 0)
                {
                    onDestroy.Invoke();
                    if (!isDestroy) {
                        gameObject.SetActive(false);
                    } else {
                        Destroy(gameObject);
                    }
                    return;
                }
            }
            // ps is null when the object has no ParticleSystem; then only the countdown can remove
            // it.
            if (ps)
            {
                if (!ps.IsAlive())
                {
                    onDestroy.Invoke();
                    if (!isDestroy) {
                        gameObject.SetActive(false);
                    } else {
                        Destroy(gameObject);
                    }
                }
            }
        }

        public void DetachFromParent()
        {
           transform.parent = null;
        }

        /// <summary>
        /// Snaps to the parent's origin after reparenting.
        /// </summary>
        public void SetParent(Transform pTransParent)
        {
            transform.parent = pTransParent;
            transform.localPosition = Vector3.zero;
        }
        
    }
}
