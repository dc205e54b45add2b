/*
 * Tracks missions and a suspicion timer. In Ready, missions are indexed by Id and start hidden
 * with no progress. CreateMission reveals one mission; the first call also shows the missions
 * panel and restarts the timer. Progress calls clamp counts to the range 0..Goal and redraw active
 * missions. The timer rises with scaled time every tick up to suspicionTimer, mistakes add seconds
 * to it, and IsSuspicionEnd reports a full slider.
 */
using System.Collections.Generic;
using Core.Foundation;
using UnityEngine;
using UnityEngine.UI;

namespace _Game.Code.Runtime.Game.Mission
{
    public class MissionController : SingletonManaged<MissionController>
    {
        /// <summary>
        /// The number of seconds until suspicion is full; it is also the slider's maximum.
        /// </summary>
        [SerializeField] private float suspicionTimer = 600f;
        [SerializeField] private float mistakePenaltySeconds = 10f;
        [SerializeField] private GameObject missionsRoot;
        [SerializeField] private Slider suspicionSlider;
        [SerializeField] private List<MissionData> missions = new();

        /// <summary>
        /// Built in InitMissions. If two missions share an Id, the later one in the list wins.
        /// </summary>
        private readonly Dictionary<string, MissionData> missionsById = new();
        private float currentTimer;
        
        protected override void Ready()
        {
            InitSuspicion();
            InitMissions();

            foreach (var mission in missions)
                mission.View.SetActive(false);
        }

        protected override void Tick()
        {
            // Uses scaled time, so a timeScale of zero stops suspicion, unlike the pointer
            // animation. The timer also runs before any mission exists.
            currentTimer += Time.deltaTime;
            currentTimer = Mathf.Min(currentTimer, suspicionTimer);
            suspicionSlider.value = currentTimer;
        }
        
        /// <summary>
        /// Reads the slider rather than currentTimer; Tick and AddSuspicionTime keep the two equal.
        /// </summary>
        public bool IsSuspicionEnd => suspicionSlider.value >= suspicionTimer;

        private void InitSuspicion()
        {
            currentTimer = 0f;
            suspicionSlider.value = 0f;
            suspicionSlider.maxValue = suspicionTimer;
        }

        private void InitMissions()
        {
            missionsRoot.SetActive(false);
            missionsById.Clear();

            foreach (var mission in missions)
            {
                mission.Count = 0;
                mission.Active = false;
                mission.View.SetActive(false);

                missionsById[mission.Id] = mission;
            }
        }

        public void CreateMission(string missionId)
        {
            if (!TryGetMission(missionId, out var mission))
                return;

            // The panel's first activation resets the timer, which discards any time counted
            // before the first mission.
            if (!missionsRoot.activeInHierarchy)
            {
                missionsRoot.SetActive(true);
                InitSuspicion();
            }

            mission.Active = true;
            AudioManager.I.Play("NewTask");
            DrawMission(mission);
        }

        /// <summary>
        /// Activates and draws every mission without showing the panel, resetting the timer or
        /// playing a sound.
        /// </summary>
        public void CreateAllMissions()
        {
            foreach (var mission in missions)
            {
                mission.Active = true;
                DrawMission(mission);
            }
        }

        public void SetMissionProgress(string missionId, int progress)
        {
            if (!TryGetMission(missionId, out var mission))
                return;

            // Sets an absolute count. With Goal 3, a progress of 5 becomes 3 and -1 becomes 0. An
            // inactive mission keeps its count and shows it once it is created.
            mission.Count = Mathf.Clamp(progress, 0, mission.Goal);

            if (mission.Active)
                DrawMission(mission);
        }

        public void AddMissionProgress(string missionId, int amount = 1)
        {
            if (!TryGetMission(missionId, out var mission))
                return;

            mission.Count = Mathf.Clamp(mission.Count + amount, 0, mission.Goal);
            // The Done sound plays on every call, even when the count was already at Goal.
            AudioManager.I.Play("Done");

            if (mission.Active)
                DrawMission(mission);
        }

        public bool TryAddMissionProgress(string missionId, int amount = 1)
        {
            if (!TryGetMission(missionId, out var mission))
                return false;

            // Unlike AddMissionProgress, this refuses and returns false once the goal is met, so
            // the caller knows whether the call counted. It plays no sound.
            if (mission.Count >= mission.Goal)
                return false;

            mission.Count = Mathf.Clamp(mission.Count + amount, 0, mission.Goal);

            if (mission.Active)
                DrawMission(mission);

            return true;
        }

        public bool IsMissionCompleted(string missionId)
        {
            return TryGetMission(missionId, out var mission)
                   && mission.Count >= mission.Goal;
        }
        
        public void AddMistakePenalty()
        {
            AddSuspicionTime(mistakePenaltySeconds);
        }

        public void AddSuspicionTime(float seconds)
        {
            // Amounts of zero or less are ignored, so this can only raise suspicion.
            if (seconds <= 0f)
                return;

            // With the default 600 s, a timer at 595 plus a 10 s penalty stops at 600, which makes
            // IsSuspicionEnd true.
            currentTimer = Mathf.Min(currentTimer + seconds, suspicionTimer);

            if (suspicionSlider != null)
                suspicionSlider.value = currentTimer;
        }

        private bool TryGetMission(string missionId, out MissionData mission)
        {
            // A blank id fails silently, while an unknown id also logs a warning.
            if (string.IsNullOrWhiteSpace(missionId))
            {
                mission = null;
                return false;
            }

            if (missionsById.TryGetValue(missionId, out mission))
                return true;

            Debug.LogWarning($"Mission '{missionId}' is not registered.", this);
            return false;
        }

        private void DrawMission(MissionData mission)
        {
            mission.View.SetActive(true);
            // The text and check image are fetched through the view's UiScope by the names "Text"
            // and "Check".
            var scope = mission.View.GetComponentInChildren<UiScope>();
            var isMissionComplete = mission.Count >= mission.Goal;
            // Text "Find files" with Count 2 and Goal 3 gives "Find files (2/3)". At 3/3 the text
            // is struck through and the check is shown.
            scope.Text("Text").text = string.Format("{0} ({1}/{2})", mission.Text, mission.Count, mission.Goal);
            scope.Text("Text").fontStyle = isMissionComplete
                ? TMPro.FontStyles.Strikethrough
                : TMPro.FontStyles.Normal;
            scope.Image("Check").gameObject.SetActive(mission.Count >= mission.Goal);
        }
        
        /// <summary>
        /// Id, Text, Goal and View are set in the inspector. Count and Active are runtime-only and
        /// are reset by InitMissions.
        /// </summary>
        [System.Serializable]
        private class MissionData
        {
            public string Id;
            public string Text;
            public int Goal = 1;

            public GameObject View;

            [System.NonSerialized]
            public int Count;

            [System.NonSerialized]
            public bool Active;
        }
    }
}
