// Stand-in for the Yandex AppMetrica Unity plugin (analytics; no service here): reports are accepted and dropped,
// the profile attribute builders return plain update objects.
using System.Collections.Generic;

public interface IYandexAppMetrica
{
    void ReportEvent(string message, Dictionary<string, object> parameters);
    void SetLocationTracking(bool enabled);
    void SetUserProfileID(string userProfileID);
    void ReportUserProfile(YandexAppMetricaUserProfile profile);
}

public static class AppMetrica
{
    public static IYandexAppMetrica Instance { get; } = new DroppingAppMetrica();

    private class DroppingAppMetrica : IYandexAppMetrica
    {
        public void ReportEvent(string message, Dictionary<string, object> parameters) { }
        public void SetLocationTracking(bool enabled) { }
        public void SetUserProfileID(string userProfileID) { }
        public void ReportUserProfile(YandexAppMetricaUserProfile profile) { }
    }
}

public class YandexAppMetricaUserProfileUpdate
{
    public YandexAppMetricaUserProfileUpdate(string key, object value) { Key = key; Value = value; }
    public string Key { get; }
    public object Value { get; }
}

public class YandexAppMetricaUserProfile
{
    private readonly List<YandexAppMetricaUserProfileUpdate> updates = new List<YandexAppMetricaUserProfileUpdate>();

    public YandexAppMetricaUserProfile Apply(YandexAppMetricaUserProfileUpdate update)
    {
        updates.Add(update);
        return this;
    }
}

/// <summary>
/// Every attribute kind shares this one class here, so any of them takes WithDelta or any
/// WithValue. In the AppMetrica plugin each factory returns its own attribute type with only the
/// methods for that kind.
/// </summary>
public class YandexAppMetricaAttribute
{
    private readonly string key;

    private YandexAppMetricaAttribute(string key) { this.key = key; }

    public static YandexAppMetricaAttribute CustomCounter(string key) => new YandexAppMetricaAttribute(key);
    public static YandexAppMetricaAttribute CustomNumber(string key) => new YandexAppMetricaAttribute(key);
    public static YandexAppMetricaAttribute CustomString(string key) => new YandexAppMetricaAttribute(key);
    public static YandexAppMetricaAttribute Name() => new YandexAppMetricaAttribute("name");
    public static YandexAppMetricaAttribute NotificationsEnabled() => new YandexAppMetricaAttribute("notifications_enabled");

    public YandexAppMetricaUserProfileUpdate WithDelta(double delta) => new YandexAppMetricaUserProfileUpdate(key, delta);
    public YandexAppMetricaUserProfileUpdate WithValue(double value) => new YandexAppMetricaUserProfileUpdate(key, value);
    public YandexAppMetricaUserProfileUpdate WithValue(string value) => new YandexAppMetricaUserProfileUpdate(key, value);
    public YandexAppMetricaUserProfileUpdate WithValue(bool value) => new YandexAppMetricaUserProfileUpdate(key, value);
}
