using UnityEngine;

namespace ACT.Utility
{
    /// <summary>
    /// Bounces an object (the "tap here" arrow) up and down from its resting position, once per call of <see cref="Update"/>.
    /// </summary>
    public class Bouncer
    {
        private readonly GameObject target;
        private readonly Vector3 restPosition;
        private readonly float length;
        private readonly float speed;

        /// <param name="length">The height of a bounce, in the parent's units.</param>
        /// <param name="speed">Bounces per second.</param>
        public Bouncer(GameObject target, float length, float speed)
        {
            this.target = target;
            restPosition = target.transform.localPosition;
            this.length = length;
            this.speed = speed;
        }

        public void Update()
        {
            if (!target.activeInHierarchy)
            {
                return;
            }
            float height = length * (float)System.Math.Abs(System.Math.Sin(System.Math.PI * speed * Time.timeAsDouble));
            target.transform.localPosition = restPosition + Vector3.up * height;
        }
    }
}
