/*
 * Dresses a character model from a six-entry short array. It hides every head, body and right-hand
 * accessory, then shows the one chosen for each slot and sets the body and face materials; with no
 * data, entry 0 of each slot is used. SetData is the single entry point, and it adds and sets up
 * an Animator only when asked and only when none is assigned yet.
 */
using UnityEngine;
namespace PelreLin
{
    public class CharacterStatus : MonoBehaviour {
        
        public enum CharacterType
        {
            Bunny, Cat, Bear
        }

        public Animator animator;
        public RuntimeAnimatorController aoc;
        public Avatar avatar;

        [SerializeField] private Renderer Body_renderer;
        [SerializeField] private Material[] Body_materials;
        
        [SerializeField] private Renderer Face_renderer;
        [SerializeField] private Material[] Face_materials;

        [SerializeField] private GameObject[] Head_Accessories;
        [SerializeField] private GameObject[] Accessories;
        [SerializeField] private GameObject[] WeaponRs;


        public CharacterType characterType;

        public short character;
        public short dance;
        public short accessorieHead;
        public short accessorieWeaponR;
        public short accessorieBody;
        public short face;
    
        public short Vdance_spd = 1;
        
        /// <summary>
        /// data must hold at least six entries, in the order character, head, body, weapon, dance,
        /// face, and each of these (except dance) must be a valid index into its array. For
        /// example, {1,0,2,0,3,1} picks Body_materials[1], Head_Accessories[0], Accessories[2],
        /// WeaponRs[0] and Face_materials[1], and stores dance 3.
        /// </summary>
        public void SetData(short[] data, bool bAddAnimator)
        {
            // Clearing all three accessory slots first means only one item per slot stays visible
            // when SetData is called again.
            for (int i = 0; i < Head_Accessories.Length; i++)
            {
                if (Head_Accessories[i].activeSelf)
                {
                    Head_Accessories[i].SetActive(false);
                }
            }
            for (int i = 0; i < Accessories.Length; i++)
            {
                if (Accessories[i].activeSelf)
                {
                    Accessories[i].SetActive(false);
                }
            }
            for(int i = 0; i < WeaponRs.Length; ++i)
            {
                if(WeaponRs[i].activeSelf)
                {
                    WeaponRs[i].SetActive(false);
                }
            }

            if(data != null)
            {
                character = data[0];
                accessorieHead = data[1];
                accessorieBody = data[2];
                accessorieWeaponR = data[3];
                dance = data[4];
                face = data[5];

                // Speed goes back to 1 only on this path; the null path keeps the previous value.
                Vdance_spd = 1;

                if (BackendSignUp.instance.BackendIsDevelop())
                {
                    Debug.LogFormat("CharacterStatus charIdx {0}, danceIdx {1}, headAcceIdx {2}, weaponRIdx {3}, _accessorieIdx {4}, _faceIdx {5}", data[0], data[1], data[2], data[3], data[4], data[5]);
                }

                Body_renderer.sharedMaterial = Body_materials[character];
            
                Head_Accessories[accessorieHead].SetActive(true);          
                Accessories[accessorieBody].SetActive(true);
                WeaponRs[accessorieWeaponR].SetActive(true);

                Face_renderer.sharedMaterial = Face_materials[face];
            }
            else
            {
                // With no data, entry 0 of every array is shown, so each array needs at least one
                // element.
                Body_renderer.sharedMaterial = Body_materials[0];
                Face_renderer.sharedMaterial = Face_materials[0];;
                Head_Accessories[0].SetActive(true);          
                Accessories[0].SetActive(true);
                WeaponRs[0].SetActive(true);
            }

            if(bAddAnimator)
            {
                // Unity's bool check treats an unassigned or destroyed Animator as missing, so
                // later calls do not add another component.
                if(!animator)
                {
                    AnimatorAddSetting();
                }
            }
        }

        void AnimatorAddSetting()
        {
            // Copies aoc and avatar onto the new component, so assign both before SetData is
            // called with bAddAnimator true.
            this.gameObject.AddComponent<Animator>();
            animator = this.GetComponent<Animator>();
            animator.runtimeAnimatorController = aoc;
            animator.avatar = avatar;
        }
    }
}
