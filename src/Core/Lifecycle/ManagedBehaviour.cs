using Core.Misc;

namespace Core.Lifecycle
{
    /// <summary>
    /// Базовый класс с управляемым жизненным циклом.
    /// </summary>
    public class ManagedBehaviour : UnityLifecycleBehaviour
    {
        #region Field

        /// <summary>
        /// Счетчик ссылок на глобальную паузу.
        /// </summary>
        public static readonly ReferenceCounter GlobalPause = new ReferenceCounter();

        /// <summary>
        /// Признак необходимости продолжать обновление даже при активной глобальной паузе.
        /// </summary>
        public virtual bool UpdateWhenPaused => false;

        /// <summary>
        /// Признак выполнения тиков жизненного цикла без паузы.
        /// </summary>
        public bool CanUpdate => UpdateWhenPaused || !GlobalPause.True;

        /// <summary>
        /// Признак выполнения первоначальной инициализации.
        /// </summary>
        private bool _initialized;

        #endregion

        #region Initialization

        /// <summary>
        /// Вызывается до <see cref="Init"/> при первом запуске Unity-методов `Awake` или `Start`.
        /// </summary>
        protected virtual void BeforeInit()
        {
        }

        /// <summary>
        /// Инициализация префаба после BeforeInit.
        /// </summary>
        protected virtual void Init()
        {
        }

        /// <summary>
        /// Вызывается в Start после инициализации.
        /// </summary>
        protected virtual void Ready()
        {
        }

        /// <summary>
        /// Вызывается каждый кадр, если нет паузы.
        /// </summary>
        protected virtual void Tick()
        {
        }

        /// <summary>
        /// Вызывается с фиксированной скоростью, если нет паузы.
        /// </summary>
        protected virtual void FixedTick()
        {
        }

        /// <summary>
        /// Вызывается после всех Update, если нет паузы.
        /// </summary>
        protected virtual void LateTick()
        {
        }

        #endregion

        #region Public_Method

        /// <summary>
        /// Гарантирует выполнение первоначальной инициализации.
        /// </summary>
        public void EnsureInitialized() => InitializeOnce();

        #endregion

        #region Unity_Methodes

        /// <summary>
        /// Unity <see cref="UnityEngine.MonoBehaviour.Awake"/>.
        /// </summary>
        protected sealed override void Awake() => InitializeOnce();

        /// <summary>
        /// Выполняет полную инициализацию жизненного цикла при первой внешней точке входа.
        /// </summary>
        private void InitializeOnce()
        {
            // This guard lets Awake, Start and EnsureInitialized all call in while the setup runs
            // only once.
            if (_initialized)
            {
                return;
            }

            // The flag is set before BeforeInit, so a call made again from inside initialization
            // returns instead of looping.
            _initialized = true;
            BeforeInit();

            // BeforeInit may destroy the object at once, as the singleton does for a duplicate.
            // Unity then compares it equal to null, so Init is skipped.
            if (this == null)
            {
                return;
            }

            Init();
        }
        /// <summary>
        /// Unity <see cref="UnityEngine.MonoBehaviour.Start"/>.
        /// </summary>
        protected sealed override void Start()
        {
            // This covers objects whose Awake did not run, so Ready always follows Init.
            EnsureInitialized();
            Ready();
        } 

        /// <summary>
        /// Unity <see cref="UnityEngine.MonoBehaviour.Update"/>.
        /// </summary>
        protected sealed override void Update()
        {
            // While paused, Tick, FixedTick and LateTick are skipped unless the subclass overrides
            // UpdateWhenPaused.
            if (CanUpdate)
            {
                Tick();
            }
        }

        /// <summary>
        /// Unity <see cref="UnityEngine.MonoBehaviour.FixedUpdate"/>.
        /// </summary>
        protected sealed override void FixedUpdate()
        {
            if (CanUpdate)
            {
                FixedTick();
            }
        }

        /// <summary>
        /// Unity <see cref="UnityEngine.MonoBehaviour.LateUpdate"/>.
        /// </summary>
        protected sealed override void LateUpdate()
        {
            if (CanUpdate)
            {
                LateTick();
            }
        }

        #endregion

        #region Pause

        /// <summary>
        /// Включить глобальную паузу.
        /// </summary>
        public void Pause()
        {
            // Each object counts once no matter how many times it pauses. The pause lasts until
            // every pausing object unpauses or is destroyed.
            GlobalPause.Add(this);
        }

        /// <summary>
        /// Выключить глобальную паузу.
        /// </summary>
        public void UnPause()
        {
            GlobalPause.Remove(this);
        }
        #endregion
    }
}
