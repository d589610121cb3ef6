/*
 * Per-platform OneSignal push backend covering log levels, registration, tags, subscription,
 * posting notifications, hashed email and location prompts. GetTags and IdsAvailable return void,
 * so their results cannot come back as return values.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public interface OneSignalPlatform
{
  void SetLogLevel(OneSignal.LOG_LEVEL logLevel, OneSignal.LOG_LEVEL visualLevel);
  void RegisterForPushNotifications();
  void SendTag(string tagName, string tagValue);
  void SendTags(IDictionary<string, string> tags);
  void GetTags();
  void DeleteTag(string key);
  void DeleteTags(IList<string> keys);
  void IdsAvailable();
  void SetSubscription(bool enable);
  void PostNotification(Dictionary<string, object> data);
  void SyncHashedEmail(string email);
  void PromptLocation();
}
