/*
 * Gives a provider its whole event surface: every named event method below forwards to SendEvent
 * by default, so a subclass only has to implement SendEvent, CustomEvent and SetUserId to handle
 * all events. A provider may override a single event method to handle that event differently. Each
 * name passed matches its method's name, and that string is what a provider sees and may map.
 */
namespace Widow.Analytics
{
    /// <summary>
    /// One analytics provider. Every event kind Analytics dispatches goes to SendEvent with the
    /// event's name (the dispatcher's name, e.g. "LevelStarted"), unless a provider overrides it.
    /// The builder may be null for AppInstall and AppLaunch.
    /// </summary>
    public abstract class AnalyticsType
    {
        /// <summary>
        /// Gets the builder exactly as the caller passed it, with no null check here, so each
        /// implementation must cope with a null builder itself.
        /// </summary>
        protected abstract void SendEvent(string eventName, AnalyticsBuilder ab);

        /// <summary>
        /// Not routed through SendEvent, so each provider chooses how count and data become an
        /// event of its own.
        /// </summary>
        public abstract void CustomEvent(string eventName, int count, string[] data);

        /// <summary>
        /// Abstract, so every provider must say what it does with the id, even if that is nothing.
        /// </summary>
        public abstract void SetUserId(string userId);

        /// <summary>
        /// These literal names act as keys for a provider's name mapping; renaming one changes what
        /// is sent, e.g. "LevelCompleted" would no longer match the Facebook provider's standard
        /// name.
        /// </summary>
        public virtual void AppInstall(AnalyticsBuilder ab) { SendEvent("AppInstall", ab); }
        public virtual void AppLaunch(AnalyticsBuilder ab) { SendEvent("AppLaunch", ab); }
        public virtual void RegistrationCompleted(AnalyticsBuilder ab) { SendEvent("RegistrationCompleted", ab); }
        public virtual void RegistrationFail(AnalyticsBuilder ab) { SendEvent("RegistrationFail", ab); }
        public virtual void TutorialCompleted(AnalyticsBuilder ab) { SendEvent("TutorialCompleted", ab); }
        public virtual void LevelStarted(AnalyticsBuilder ab) { SendEvent("LevelStarted", ab); }
        public virtual void LevelRestarted(AnalyticsBuilder ab) { SendEvent("LevelRestarted", ab); }
        public virtual void LevelExited(AnalyticsBuilder ab) { SendEvent("LevelExited", ab); }
        public virtual void LevelCompleted(AnalyticsBuilder ab) { SendEvent("LevelCompleted", ab); }
        public virtual void LevelLost(AnalyticsBuilder ab) { SendEvent("LevelLost", ab); }
        public virtual void LevelDuration(AnalyticsBuilder ab) { SendEvent("LevelDuration", ab); }
        public virtual void PurchaseStart(AnalyticsBuilder ab) { SendEvent("PurchaseStart", ab); }
        public virtual void PurchaseSuccess(AnalyticsBuilder ab) { SendEvent("PurchaseSuccess", ab); }
        public virtual void PurchaseFail(AnalyticsBuilder ab) { SendEvent("PurchaseFail", ab); }
        public virtual void SocialInvite(AnalyticsBuilder ab) { SendEvent("SocialInvite", ab); }
        public virtual void SocialRequest(AnalyticsBuilder ab) { SendEvent("SocialRequest", ab); }
        public virtual void SessionDuration(AnalyticsBuilder ab) { SendEvent("SessionDuration", ab); }
        public virtual void SessionStart(AnalyticsBuilder ab) { SendEvent("SessionStart", ab); }
        public virtual void SessionEnd(AnalyticsBuilder ab) { SendEvent("SessionEnd", ab); }
        public virtual void Error(AnalyticsBuilder ab) { SendEvent("Error", ab); }
        public virtual void ButtonClicked(AnalyticsBuilder ab) { SendEvent("ButtonClicked", ab); }
        public virtual void ItemUsed(AnalyticsBuilder ab) { SendEvent("ItemUsed", ab); }
        public virtual void CurrencyChanged(AnalyticsBuilder ab) { SendEvent("CurrencyChanged", ab); }
        public virtual void AdEvent(AnalyticsBuilder ab) { SendEvent("AdEvent", ab); }
        public virtual void LogScreen(AnalyticsBuilder ab) { SendEvent("LogScreen", ab); }
    }
}
