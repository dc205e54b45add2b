using UnityEngine;

namespace Core.Lifecycle
{
    /// <summary>
    /// Базовый класс с Unity Lifecycle-методами.
    /// Отвечает за MonoBehaviour API и его порядок вызова.
    /// </summary>
    public abstract class UnityLifecycleBehaviour : MonoBehaviour
    {
        #region Unity_Methodes_Type

        /// <summary>
        /// Unity <see cref="MonoBehaviour.Awake"/>.
        /// </summary>
        protected virtual void Awake()
        {
        }

        /// <summary>
        /// Unity <see cref="MonoBehaviour.Start"/>.
        /// </summary>
        protected virtual void Start()
        {
        }

        /// <summary>
        /// Unity <see cref="MonoBehaviour.Update"/>.
        /// </summary>
        protected virtual void Update()
        {
        }

        /// <summary>
        /// Unity <see cref="MonoBehaviour.FixedUpdate()"/>.
        /// </summary>
        protected virtual void FixedUpdate()
        {
        }

        /// <summary>
        /// Unity <see cref="MonoBehaviour.LateUpdate"/>.
        /// </summary>
        protected virtual void LateUpdate()
        {
        }
        #endregion
    }
}
