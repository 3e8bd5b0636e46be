namespace PelreLin
{
    /// <summary>
    /// 처음 쓰일 때 만들어지는 단일 인스턴스 (MonoBehaviour가 아닌 클래스용)
    /// </summary>
    public class Singleton<T> where T : class, new()
    {
        private static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                    instance = new T();
                return instance;
            }
        }
    }
}
