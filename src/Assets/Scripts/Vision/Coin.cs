using UnityEngine;

namespace Vision
{
    /// <summary>
    /// A feedback coin (medal): it drifts away from where it was shown, at its velocity times a scale.
    /// </summary>
    public class Coin : MonoBehaviour
    {
        [SerializeField] private Vector3 velocity = new Vector3(0f, 200f, 0f);

        private float velocityScale = 1f;

        public void SetVelocityScale(float scale)
        {
            velocityScale = scale;
        }

        private void Update()
        {
            transform.localPosition += velocity * (velocityScale * Time.deltaTime);
        }
    }
}
