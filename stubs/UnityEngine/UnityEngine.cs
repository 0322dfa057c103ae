// A plain stand-in for the Unity engine, which can't be had here: only the members that the game's
// scripts call. WWW posts its form over HTTP at once, so that "yield return www" finds it done; disposing it
// releases the response.
using System;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
    public class MonoBehaviour
    {
    }

    public class WWWForm
    {
        internal MultipartFormDataContent content = new MultipartFormDataContent();

        public void AddField(string fieldName, string value)
        {
            content.Add(new StringContent(value), fieldName);
        }

        public void AddBinaryData(string fieldName, byte[] contents)
        {
            content.Add(new ByteArrayContent(contents), fieldName, fieldName);
        }
    }

    public class WWW : IDisposable
    {
        private HttpResponseMessage response;

        public string error { get; private set; }
        public string text { get; private set; }
        public byte[] bytes { get; private set; }

        public WWW(string url, WWWForm form)
        {
            using(HttpClient client = new HttpClient())
            {
                try
                {
                    response = client.PostAsync(url, form.content).GetAwaiter().GetResult();
                    bytes = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                    text = Encoding.UTF8.GetString(bytes);
                    if(!response.IsSuccessStatusCode)
                    {
                        error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                } catch (Exception e)
                {
                    error = e.Message;
                }
            }
        }

        public void Dispose()
        {
            response?.Dispose();
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Writable here, starting as the machine name; Unity's is a read-only property.
        /// </summary>
        public static string deviceUniqueIdentifier = Environment.MachineName;
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaLocalAreaNetwork
    }

    public static class Application
    {
        /// <summary>
        /// Settable here and reachable until changed; Unity's is read-only and reports the device's
        /// network.
        /// </summary>
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static string loadedLevelName { get; private set; }

        public static void LoadLevel(string name)
        {
            // This stub only records the name; Unity loads the scene.
            loadedLevelName = name;
        }
    }
}
