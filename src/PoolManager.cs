/*
 * Keeps one list of instances per prefab and hands back a copy placed at the requested position
 * and rotation, reusing an inactive copy when there is one and otherwise instantiating and
 * recording a new one. An instance goes back into the pool only when something else deactivates
 * it; nothing here deactivates objects.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PelreLin
{
    /// <summary>
    /// Effect pool: an inactive copy of the prefab is reused, otherwise a new copy is made.
    /// </summary>
    public static class PoolManager
    {
        private static readonly Dictionary<GameObject, List<GameObject>> pools = new Dictionary<GameObject, List<GameObject>>();

        public static GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation)
        {
            List<GameObject> list;
            if (pools.TryGetValue(prefab, out list) == false)
            {
                list = new List<GameObject>();
                pools.Add(prefab, list);
            }

            // Walks backwards so RemoveAt on a destroyed entry does not skip the next one; Unity's
            // overloaded == makes a destroyed object compare equal to null.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                GameObject obj = list[i];
                // 씬이 바뀌면 지워진 것
                if (obj == null)
                {
                    list.RemoveAt(i);
                    continue;
                }

                if (obj.activeSelf == false)
                {
                    obj.transform.position = position;
                    obj.transform.rotation = rotation;
                    obj.SetActive(true);
                    return obj;
                }
            }

            GameObject inst = Object.Instantiate(prefab, position, rotation);
            list.Add(inst);
            return inst;
        }
    }
}
