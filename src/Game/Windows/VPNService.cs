using System;
using Core.Foundation;

namespace Game.Windows
{
    /// <summary>
    /// Хранит состояние подключения VPN и сообщает о его смене.
    /// Регистрируется в <see cref="SingletonManaged{VPNService}"/>.
    /// </summary>
    public class VPNService : SingletonManaged<VPNService>
    {
        #region Field

        /// <summary>
        /// Подключён ли VPN.
        /// </summary>
        private bool isVPNConnected;

        #endregion

        #region Property

        /// <summary>
        /// Подключён ли VPN.
        /// </summary>
        public bool IsVPNConnected => isVPNConnected;

        #endregion

        #region Event

        /// <summary>
        /// Событие смены подключения.
        /// </summary>
        public event Action OnConnectionChanged;

        #endregion

        #region Public_Methodes

        /// <summary>
        /// Переключает подключение.
        /// </summary>
        /// <param name="notify">Сообщить ли о смене сразу. Иначе вызывающий сообщает сам через
        /// <see cref="NotifyConnectionChanged"/>.</param>
        public void ToggleVPN(bool notify)
        {
            isVPNConnected = !isVPNConnected;

            if (notify)
            {
                NotifyConnectionChanged();
            }
        }

        /// <summary>
        /// Сообщает подписчикам о смене подключения.
        /// </summary>
        public void NotifyConnectionChanged()
        {
            OnConnectionChanged?.Invoke();
        }

        #endregion
    }
}
