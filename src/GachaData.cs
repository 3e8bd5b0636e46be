/*
 * Names the gacha probability card for each item kind; each name here equals that kind's table
 * key.
 */
namespace PelreLin
{
    /// <summary>
    /// 뽑기 확률 카드 이름
    /// </summary>
    [System.Serializable]
    public class GachaData
    {
        public string gacha_key_character;
        public string gacha_key_accesHead;
        public string gacha_key_accesBody;
        public string gacha_key_accesWeaponR;
        public string gacha_key_dance;
        public string gacha_key_face;
    }
}
