using Core.Lifecycle;
using UnityEngine;
namespace Core.Foundation
{
    /// <summary>
    /// Реализует singleton с интеграцией в управляемый жизненный цикл приложения.
    /// 
    /// Особенности:
    /// - гарантирует наличие только одного экземпляра типа в сцене;
    /// - автоматически очищает статическую ссылку при уничтожении объекта.
    /// 
    /// Использование:
    /// - унаследуйте класс от <see cref="SingletonManaged{T}"/>;
    /// - обращайтесь к экземпляру через свойство <see cref="I"/>.
    /// </summary>
    public abstract class SingletonManaged<T> : ManagedBehaviour where T : SingletonManaged<T>
    {
        #region Field

        /// <summary>
        /// Not destroy.
        /// </summary>
        [SerializeField] private bool dontDestroyOnLoad = false;

        #endregion

        #region Private_Property

        /// <summary>
        /// Примари инстанс.
        /// </summary>
        public static T I { get; private set; }

        #endregion

        #region Unity_Methodes
        
        /// <summary>
        /// Устанавливает примари инстанс.
        /// </summary>
        protected sealed override void BeforeInit()
        {
            // A second instance destroys its own GameObject at once and keeps the first one, so the
            // null check in InitializeOnce stops Init.
            if (I != null && I != this)
            {
                DestroyImmediate(gameObject);

                return;
            }

            I = (T)this;

            if (dontDestroyOnLoad)
            {
                DontDestroyOnLoad(gameObject);
            }
        }

        /// <summary>
        /// Unity Destroy.
        /// </summary>
        protected virtual void OnDestroy()
        {
            if (I == this)
            {
                // The reference is cleared only when the primary instance is destroyed. A
                // destroyed duplicate leaves it in place.
                I = null;
            }
        }

        #endregion
    }
}
