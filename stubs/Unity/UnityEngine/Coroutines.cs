// Stand-in for Unity's yield instructions (Coroutine, WaitForSeconds, WaitForSecondsRealtime, WaitForEndOfFrame,
// CustomYieldInstruction, WaitUntil, WaitWhile, AsyncOperation) and for UnityEngine.WWW / WWWForm (HTTP with
// System.Net.Http off the main thread). Coroutines are run by Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal string method;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal int readyFrame;
        internal float until;
        internal bool done;
    }

    /// <summary>Waits for the given seconds of scaled game time.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>A yield instruction that keeps the coroutine waiting while keepWaiting is true (checked once a frame).</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    /// <summary>Waits for the given seconds of unscaled time.</summary>
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return predicate(); } }
    }

    /// <summary>
    /// An asynchronous load. A scene load advances its progress each frame up to 0.9 and stops there while
    /// allowSceneActivation is false; once allowed, the scene is loaded at the start of the next frame and isDone turns true.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        internal string sceneName;
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }

        /// <summary>One frame of loading; returns true when the scene should be activated now.</summary>
        internal bool Tick()
        {
            if (isDone) return false;
            if (progress < 0.9f) { progress = Math.Min(0.9f, progress + 0.45f); return false; }
            return allowSceneActivation;
        }
    }

    /// <summary>
    /// An HTTP request done with System.Net.Http off the main thread: WWW(url) is a GET, WWW(url, form) a POST with
    /// the form's fields as application/x-www-form-urlencoded. Yield it in a coroutine; error is null on success.
    /// </summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        internal static readonly List<Task> pending = new List<Task>();
        readonly Task task;
        volatile bool done;
        byte[] data;
        string failure;

        public WWW(string url) : this(url, (WWWForm)null) { }
        public WWW(string url, WWWForm form)
        {
            this.url = url;
            task = Task.Run(async () =>
            {
                try
                {
                    var response = form == null ? await client.GetAsync(url)
                        : await client.PostAsync(url, new FormUrlEncodedContent(form.fields));
                    data = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
                catch (Exception e) { failure = e.InnerException?.Message ?? e.Message; }
                done = true;
            });
            lock (pending) pending.Add(task);
        }

        public string url { get; private set; }
        public bool isDone { get { return done; } }
        public override bool keepWaiting { get { return !done; } }
        public string error { get { return done ? failure : null; } }
        public byte[] bytes { get { return done && data != null ? data : new byte[0]; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        public void Dispose() { }
    }

    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
    }
}
