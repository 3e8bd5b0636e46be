using UnityEngine;

namespace PelreLin
{
    /// <summary>
    /// Tints an effect with a team colour.
    /// </summary>
    public class ParticleColor : MonoBehaviour
    {
        public Renderer[] renderers;

        public void SetColor(Color color)
        {
            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].material.color = color;
            }
        }
    }
}
