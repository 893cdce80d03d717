/*
 * Reports an achievement as fully complete to the active social platform, but only on Android with
 * an authenticated local user, and logs whether the report succeeded; anywhere else it only logs
 * the completion. Each Achievement gets its reporting id after deserialization: reflection looks
 * up a public static constant on GooglePlayGameServicesIDs whose name matches the serialized
 * googlePlayFieldName.
 */
using System;
using System.Reflection;

using UnityEngine;
using Object = UnityEngine.Object;

public class Achievements : ScriptableObject
{
    public void Complete(Achievement achievement) {
        if(IsSupportedAndActive()) {
            // The callback runs later with the platform's success flag; complete (100) marks the
            // achievement as fully achieved.
            Social.Active.ReportProgress(achievement.id, complete, success => LogAchievementSuccess(achievement, success));
        } else {
            Debug.Log(string.Format("Completed achievement {0}", achievement.googlePlayFieldName));
        }
    }

    private void LogAchievementSuccess(Achievement achievement, bool success) {
        if(success) {
            Debug.Log(string.Format("Successfully reported achievement {0} as complete", achievement.id));
        } else {
            Debug.Log(string.Format("Failed to report achievement {0} as complete", achievement.id));
        }
    }

    public bool IsSupported() {
        return Application.platform == RuntimePlatform.Android;
    }

    public bool IsSupportedAndActive() {
        if(!IsSupported()) {
            return false;
        }

        // Even on Android, nothing is reported until the local user is authenticated.
        return Social.localUser.authenticated;
    }

    [Serializable]
    public class Achievement : ISerializationCallbackReceiver
    {
        public string id {
            get { return googlePlayId; }
        }

        /// <summary>
        /// This field is not serialized, so its value is rebuilt from googlePlayFieldName on every
        /// deserialization.
        /// </summary>
        private string googlePlayId;

        [SerializeField]
        public string iTunesId;

        [SerializeField]
        public string googlePlayFieldName;

        [SerializeField]
        public string steamName;

        public void OnBeforeSerialize() {
        }

        public void OnAfterDeserialize() {
            FieldInfo field = googlePlayGameServicesIDs.GetField(googlePlayFieldName, BindingFlags.Public | BindingFlags.Static);
            // If no constant has that name, an error is logged and googlePlayId keeps its previous
            // value, which is usually unset.
            if(field == null) {
                Debug.LogError(string.Format("Could not find id for {0}", googlePlayFieldName));
                return;
            }

            // GetRawConstantValue reads the compile-time literal, so the matching field must be a
            // const string.
            googlePlayId = (string)field.GetRawConstantValue();
        }

        private static Type googlePlayGameServicesIDs = typeof(GooglePlayGameServicesIDs);
    }

    public Achievement completedAllPacks;
    public Achievement completedFinalLevelSecretSolution;

    public Achievement[] completedPack;

    private const float revealed = 0f;
    private const float complete = 100f;
}
