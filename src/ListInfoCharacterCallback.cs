/*
 * Names the cell after its list index and, each frame, records in ppp the world distance between
 * the assigned rectTransform and this object.
 */
namespace PelreLin {
    using UnityEngine;
    using UnityEngine.UI;

    public class ListInfoCharacterCallback : MonoBehaviour
    {
        [SerializeField] int rm_idx;

        public LayoutElement element;
        private static float[] randomWidths = new float[] { 100, 150, 50 };

        [SerializeField] private RectTransform rectTransform;
        [SerializeField] private float ppp;


        void Awake()
        {
        }


        private void ScrollCellIndex(int idx)
        {
            gameObject.name = string.Format("Cell{0}", idx.ToString());
        }

        private void Update()
        {
            // Skipped while rectTransform is unassigned, leaving ppp at its last value.
            if (rectTransform)
            {
                ppp = Vector2.Distance(rectTransform.transform.position, transform.position);
            }
        }
    }
}
