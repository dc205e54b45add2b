using System.Collections.Generic;
using UnityEngine;

namespace Core.Misc
{
    /// <summary>
    /// Счётчик ссылок для объектов Unity.
    /// </summary>
    public class ReferenceCounter
    {
        #region Property

        /// <summary>
        /// True, если на текущий момент есть ссылка на объект.
        /// </summary>
        public bool True
        {
            get
            {
                // Destroyed Unity objects compare equal to null, so a pausing object that is
                // destroyed without releasing stops counting.
                references.RemoveWhere(x => x == null);
                return references.Count > 0;
            }
        }

        #endregion

        #region Field

        /// <summary>
        /// Множество ссылающихся объектов.
        /// </summary>
        private readonly HashSet<Object> references = new HashSet<Object>();

        #endregion

        #region Public_Method

        /// <summary>
        /// Добавить ссылку на объект.
        /// </summary>
        /// <param name="obj">Объект для добавления.</param>
        public void Add(Object obj)
        {
            // This is a set, so adding the same object twice counts once, and a single Remove
            // releases it.
            references.Add(obj);
        }

        /// <summary>
        /// Удалить ссылку на объект.
        /// </summary>
        /// <param name="obj">Объект для удаления.</param>
        public void Remove(Object obj)
        {
            references.Remove(obj);
        }
        #endregion
    }
}
